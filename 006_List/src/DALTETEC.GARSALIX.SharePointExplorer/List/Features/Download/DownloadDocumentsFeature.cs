/*
 * Provides the list feature that downloads the selected files of a document library. The command
 * is enabled only for a ListViewModel whose library view has at least one selected file. Executing
 * it asks for a target folder and opens a DownloadWindow filled with one download item per
 * selected file. Download does the same for a folder the caller supplies and also sets a
 * completion callback. Exceptions are logged, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download.Views;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;
using System.Windows.Forms;
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download
{
    public sealed class DownloadDocumentsFeature : IListFeature
    {
        public DownloadDocumentsFeature()
        {
            this.Command = new Command(CommandExecute, CommandCanExecute);
        }

        public string Id
        {
            get { return "DownloadDocumentsFeature"; }
        }

        public string Title { get; set; }

        public ICommand Command { get; private set; }

        /// <summary>
        /// Each check falls through to false: a parameter that is not a ListViewModel, no list, a
        /// list that is not a document library, no selected view, or zero selected files. Any
        /// exception while checking also yields false, so the command stays disabled instead of
        /// failing.
        /// </summary>
        private bool CommandCanExecute(object param)
        {
            try
            {
                ListViewModel listViewModel = param as ListViewModel;

                if (listViewModel == null)
                {
                    return false;
                }

                if (listViewModel.SPList == null)
                {
                    return false;
                }

                if (!listViewModel.SPList.IsDocumentLibrary)
                {
                    return false;
                }

                if (listViewModel.SelectedView == null)
                {
                    return false;
                }

                if (listViewModel.SelectedView.GetSelectedSPFiles().Count == 0)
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
                // Relies on CanExecute having passed; a null or wrong parameter throws here and
                // ends in the log below.
                ListViewModel listViewModel = param as ListViewModel;
                ISPList spList = listViewModel.SPList;
                ISPItemCollection spItems = listViewModel.SelectedView.GetSelectedSPFiles();

                FolderBrowserDialog dialog = new FolderBrowserDialog();
                // Application is fully qualified because both System.Windows and
                // System.Windows.Forms are imported. FindResource throws on a missing key, which
                // is logged; a resource that is not a string becomes a null description.
                dialog.Description = System.Windows.Application.Current.FindResource("sharepointexplorer_list_feature_download_folder_browser_description") as string;
                DialogResult res = dialog.ShowDialog();

                // Cancelling the dialog downloads nothing.
                if (res == DialogResult.OK)
                {
                    DownloadWindow downloadWindow = ServiceLocator.Current.GetInstance<DownloadWindow>();
                    downloadWindow.ViewModel.CreateDownloadItems(spItems, spList.NavigationModel.WebServiceContract, dialog.SelectedPath);
                    downloadWindow.Show();
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Debug, Priority.Highest);
            }
        }

        /// <summary>
        /// Skips both the dialog and the CanExecute checks, so spList and spItems must be non-null.
        /// The callback is set after the items are created and before the window is shown.
        /// </summary>
        public void Download(ISPList spList, ISPItemCollection spItems, string targetFolderPath, Action<IDownloadItemCollection> onDownloadCompleted)
        {
            try
            {
                DownloadWindow downloadWindow = ServiceLocator.Current.GetInstance<DownloadWindow>();
                downloadWindow.ViewModel.CreateDownloadItems(spItems, spList.NavigationModel.WebServiceContract, targetFolderPath);
                downloadWindow.ViewModel.DownloadCompletedAction = onDownloadCompleted;
                downloadWindow.Show();
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Debug, Priority.Highest);
            }
        }
    }
}
