/*
 * A list feature whose command pastes clipboard content into a document library by sending it
 * through the upload dialog. CanExecute requires a ListViewModel that has a document library list
 * and a selected view. It then asks the drag-drop service whether the clipboard's data object
 * would be taken as a Copy onto the list's navigation model. Execute converts that same clipboard
 * object with the drag-drop service and stores the result in the view model's DialogData. It then
 * asks the view model to show UploadDialog. A failure on either path gives false or is logged, and
 * nothing is thrown to the caller.
 */
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Clipboard
{
    using DALTETEC.GARSALIX.Infrastructure.Composition;
    using DALTETEC.GARSALIX.Infrastructure.Localization;
    using DALTETEC.GARSALIX.Infrastructure.Logging;
    using DALTETEC.GARSALIX.Infrastructure.MVVM;
    using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Views;
    using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;
    using System;
    using System.ComponentModel.Composition;
    using System.Windows;

    public class PasteDocumentsFeature : IListFeature
    {
        #region Properties

        public IClipboardService ClipboardService
        {
            get;
            private set;

        }
        public string Id
        {
            get
            {
                return "PasteDocumentsFeature";
            }
        }

        public string Title { get; set; }

        /// <summary>
        /// Gets the UI command to invoke this Feature.
        /// </summary>
        public System.Windows.Input.ICommand Command { get; private set; }
        #endregion Properties

        #region Constructors

        public PasteDocumentsFeature(IClipboardService clipboardService)
        {
            this.ClipboardService = clipboardService;

            // Init UI Command.
            Command = new Command(CommandExecute, CommandCanExecute);
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Each guard returns false as soon as one precondition fails, so the command is enabled
        /// only when every check passes.
        /// </summary>
        private bool CommandCanExecute(object param)
        {
            try
            {
                var listViewModel = param as ListViewModel;
                if (listViewModel == null)
                {
                    return false;
                }

                if (listViewModel.SPList == null)
                {
                    return false;
                }

                // Only support document library for now.
                if (!listViewModel.SPList.IsDocumentLibrary)
                {
                    return false;
                }

                if (listViewModel.SelectedView == null)
                {
                    return false;
                }

                // The service is resolved from the global locator on each evaluation rather than
                // injected through the constructor.
                var dragDropService = ServiceLocator.Current.GetInstance<IListDragDropService>();
                // The as-cast gives null when the clipboard returns some other IDataObject
                // implementation, and that null is passed on to DragOver.
                var dataObject = System.Windows.Clipboard.GetDataObject() as DataObject;
                // Only a Copy effect enables pasting; any other effect returned for the clipboard
                // data disables the command.
                if (dragDropService.DragOver(listViewModel.SPList.NavigationModel, dataObject) != DragDropEffects.Copy)
                {
                    return false;
                }

                // Can execute command.
                return true;
            }
            catch
            {
                // Reading the clipboard can throw, for example when another process holds it open,
                // so any exception simply disables the command.
                return false;
            }
        }

        private void CommandExecute(object param)
        {
            try
            {
                // Call upload command.
                var listViewModel = param as ListViewModel;

                // Execute does not repeat the CanExecute checks; a null view model throws here or
                // below and ends in the logging catch.
                var dragDropService = ServiceLocator.Current.GetInstance<IListDragDropService>();
                var dataObject = System.Windows.Clipboard.GetDataObject() as DataObject;
                // DialogData is assigned before ShowDialogCommand runs, so the converted clipboard
                // data is already on the view model when the dialog is requested.
                listViewModel.DialogData = dragDropService.ConvertDataObject(dataObject);
                listViewModel.ShowDialogCommand.Execute(typeof(UploadDialog));
            }
            catch (Exception ex)
            {
                // Errors are only logged, at high priority, and the user sees no dialog.
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }
        #endregion Methods
    }
}
