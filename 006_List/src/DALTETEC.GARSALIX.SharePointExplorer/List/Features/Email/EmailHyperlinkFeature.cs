/*
 * A list feature whose command emails links to the items selected in a list's current view.
 * CanExecute enables it only for a ListViewModel with a selected view that holds at least one
 * selected item, and it treats any exception as disabled. Execute passes the view model's list and
 * that same selection to the email service, logging failures instead of throwing them.
 */
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Email
{
    using DALTETEC.GARSALIX.Infrastructure.Composition;
    using DALTETEC.GARSALIX.Infrastructure.Localization;
    using DALTETEC.GARSALIX.Infrastructure.Logging;
    using DALTETEC.GARSALIX.Infrastructure.MVVM;
    using DALTETEC.GARSALIX.SharePoint.Client;
    using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;
    using System;
    using System.ComponentModel.Composition;

    public sealed class EmailHyperlinkFeature : IListFeature
    {
        #region Properties
        public IEmailService EmailService
        {
            get;
            private set;

        }
        public string Id
        {
            get
            {
                // The id is EmailHyperlinksFeature, with a plural unlike the class name, and any
                // lookup by id must use exactly this string.
                return "EmailHyperlinksFeature";
            }
        }

        public string Title { get; set; }

        /// <summary>
        /// Gets the UI command to invoke this Feature.
        /// </summary>
        public System.Windows.Input.ICommand Command { get; private set; }
        #endregion Properties

        #region Constructors

        public EmailHyperlinkFeature(IEmailService emailService)
        {
            this.EmailService = emailService;

            // Init UI Command.
            Command = new Command(CommandExecute, CommandCanExecute);
        }
        #endregion Constructors

        #region Methods

        private bool CommandCanExecute(object param)
        {
            try
            {
                var listViewModel = param as ListViewModel;
                if (listViewModel == null)
                {
                    return false;
                }

                if (listViewModel.SelectedView == null)
                {
                    return false;
                }

                // Get Items from the selected view.
                if (listViewModel.SelectedView.GetSelectedSPItems().Count == 0)
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void CommandExecute(object param)
        {
            try
            {
                // Execute does not repeat the checks; a null view model or selected view throws
                // NullReferenceException, which the catch below logs.
                var listViewModel = param as ListViewModel;

                // Get SPList.
                var spList = listViewModel.SPList;

                // Get Items from the selected view.
                var spItems = listViewModel.SelectedView.GetSelectedSPItems();

                // Generate hyperlinks.
                this.EmailService.EmailHyperlinks(spList, spItems);
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }
        #endregion Methods
    }
}
