/*
 * Lets the user drag the files selected in a document library's current view out of the list, by
 * handing them to the clipboard service. The command's parameter is the ListViewModel. The
 * can-execute check walks the same chain of objects that execute reads later. Failures are
 * absorbed in both methods: can-execute returns false, and execute logs the error.
 */
using System;
using DALTETEC.GARSALIX.Infrastructure.Extensions;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Clipboard
{
    /// <summary>
    /// Drags the selected documents out of the list as virtual files (dropped into Explorer, Outlook, ...).
    /// </summary>
    public class DragDocumentsFeature : IListFeature
    {
        public DragDocumentsFeature(IClipboardService clipboardService)
        {
            ClipboardService = clipboardService;
            // Both command methods receive the ListViewModel as their parameter.
            Command = new Command(CommandExecute, CommandCanExecute);
        }

        public IClipboardService ClipboardService { get; private set; }

        #region IListFeature Members

        public string Id
        {
            get { return BuiltInListFeatureId.DragDocuments; }
        }

        public string Title { get; set; }

        public System.Windows.Input.ICommand Command { get; private set; }

        #endregion

        /// <summary>
        /// Enabled only for a document library with a selected view and at least one selected file.
        /// A wrong parameter type, any null along the chain, or an exception while reading the
        /// selection all give false.
        /// </summary>
        private bool CommandCanExecute(object param)
        {
            try
            {
                ListViewModel viewModel = param as ListViewModel;

                if (viewModel == null)
                {
                    return false;
                }

                if (viewModel.SPList == null)
                {
                    return false;
                }

                if (viewModel.SPList.IsDocumentLibrary == false)
                {
                    return false;
                }

                if (viewModel.SelectedView == null)
                {
                    return false;
                }

                if (viewModel.SelectedView.GetSelectedSPFiles().Count == 0)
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

        /// <summary>
        /// Reads the selection again at execute time and skips the drag if it is now empty. Any
        /// exception here is logged at high priority and not rethrown.
        /// </summary>
        private void CommandExecute(object param)
        {
            try
            {
                ListViewModel viewModel = param as ListViewModel;

                ISPList spList = viewModel.SPList;
                ISPItemCollection spItems = viewModel.SelectedView.GetSelectedSPFiles();

                if (spItems.Count > 0)
                {
                    ClipboardService.DragDocuments(spList, spItems);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Error, Priority.High);
            }
        }
    }
}
