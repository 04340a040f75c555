using System;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms.Views;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms
{
    /// <summary>
    /// Creates a new item: the content type dialog of the list lets the user pick the content type, which then opens
    /// the new form (or a new Office document for a document content type).
    /// </summary>
    public class NewItemFeature : IListFeature
    {
        public NewItemFeature()
        {
            Command = new Command(CommandExecute, CommandCanExecute);
        }

        #region IListFeature Members

        public string Id
        {
            get { return BuiltInListFeatureId.NewItem; }
        }

        public string Title { get; set; }

        public System.Windows.Input.ICommand Command { get; private set; }

        #endregion

        /// <summary>
        /// Needs a list but no selection, because a new item is created rather than an existing one
        /// opened.
        /// </summary>
        private bool CommandCanExecute(object param)
        {
            ListViewModel viewModel = param as ListViewModel;

            return viewModel != null && viewModel.SPList != null;
        }

        /// <summary>
        /// Shows the content type picker instead of a form; the picker decides which form or
        /// document to open. Failures are logged, not thrown.
        /// </summary>
        private void CommandExecute(object param)
        {
            try
            {
                ListViewModel viewModel = param as ListViewModel;

                SelectContentTypeDialog dialog = ServiceLocator.Current.GetInstance<SelectContentTypeDialog>();
                dialog.ViewModel.List = viewModel;
                dialog.ViewModel.CloseCommand = viewModel.CloseDialogCommand;

                // The dialog is shown only if the view model's show command accepts it.
                if (viewModel.ShowDialogCommand.CanExecute(dialog))
                {
                    viewModel.ShowDialogCommand.Execute(dialog);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }
    }
}
