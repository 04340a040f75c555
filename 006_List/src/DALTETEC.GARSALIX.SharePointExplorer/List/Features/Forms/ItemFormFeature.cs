/*
 * Base for list commands that open a form for the single selected item in a dialog; subclasses
 * supply only the feature id and the FormType. The command parameter is the ListViewModel.
 * Can-execute requires exactly one selected item. Execute builds the form URL for that item, fills
 * a FormDialog taken from the service locator, and shows it through the list's ShowDialogCommand.
 */
using System;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.DialogPages;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms.Views;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms
{
    /// <summary>
    /// Opens a form (edit or display) of the selected item in a form dialog.
    /// </summary>
    public abstract class ItemFormFeature : IListFeature
    {
        private readonly FormType formType;

        protected ItemFormFeature(string id, FormType formType)
        {
            Id = id;
            this.formType = formType;
            Command = new Command(CommandExecute, CommandCanExecute);
        }

        #region IListFeature Members

        public string Id { get; private set; }

        public string Title { get; set; }

        public System.Windows.Input.ICommand Command { get; private set; }

        #endregion

        /// <summary>
        /// Exactly one selected item is required, because execute reads index 0. Zero or several
        /// items, a missing list or view, or an exception while reading the selection all give
        /// false.
        /// </summary>
        private bool CommandCanExecute(object param)
        {
            try
            {
                ListViewModel viewModel = param as ListViewModel;

                if (viewModel == null || viewModel.SPList == null || viewModel.SelectedView == null)
                {
                    return false;
                }

                return viewModel.SelectedView.GetSelectedSPItems().Count == 1;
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
                ListViewModel viewModel = param as ListViewModel;
                ISPItem spItem = viewModel.SelectedView.GetSelectedSPItems()[0];

                FormInfo formInfo = new FormInfo(viewModel.SPList, formType, spItem.Id);
                FormDialog formDialog = ServiceLocator.Current.GetInstance<FormDialog>();
                // The dialog page gets the item's form URL with isdlg=1 appended, together with
                // the list the item belongs to.
                formDialog.ViewModel.FormInfo = new DialogPageInfo()
                {
                    Url = formInfo.BuildUrl() + "&isdlg=1",
                    SPList = viewModel.SPList
                };
                formDialog.ViewModel.Title = spItem.Title;
                // Closing the dialog runs the list's CloseDialogCommand.
                formDialog.ViewModel.CloseCommand = viewModel.CloseDialogCommand;

                // Showing the dialog is left to the list view model. If its ShowDialogCommand
                // refuses, the prepared dialog is not shown.
                if (viewModel.ShowDialogCommand.CanExecute(formDialog))
                {
                    viewModel.ShowDialogCommand.Execute(formDialog);
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or showing the form is logged and not rethrown.
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }
    }
}
