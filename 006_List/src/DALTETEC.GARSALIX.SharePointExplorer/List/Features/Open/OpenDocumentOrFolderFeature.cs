/*
 * Opens the selected list item: a folder is navigated into inside the workspace, a .msg file is
 * downloaded to a fresh temporary folder and then started from its local path, and any other file
 * is handed to the open document service. The command accepts either an item context or a list
 * context; for a list context the first selected file is used, or the first selected folder when
 * no file is selected. CommandCanExecute requires the whole chain item, view, list context and
 * list to be present. Exceptions during execution are logged with high priority and not rethrown.
 */
using System;
using System.Collections.Generic;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Diagnostics;
using DALTETEC.GARSALIX.Infrastructure.IO;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Open.Models;
using System.IO;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Open
{
    /// <summary>
    /// List feature whose Command opens documents or folders.
    /// </summary>
    public sealed class OpenDocumentOrFolderFeature : IListFeature
    {
        /// <summary>
        /// OpenDocumentOrFolderFeature 생성자
        /// </summary>
        /// <param name="openDocumentService">문서 열기 서비스</param>
        public OpenDocumentOrFolderFeature(
            IOpenDocumentService openDocumentService)
        {
            this.OpenDocumentService = openDocumentService;

            this.Command = new Command(CommandExecute, CommandCanExecute);
        }

        /// <summary>
        /// 문서 열기 서비스
        /// </summary>
        public IOpenDocumentService OpenDocumentService { get; private set; }

        public string Id
        {
            // Fixed identifier for this feature.
            get { return "OpenDocumentOrFolderFeature"; }
        }

        public string Title { get; set; }

        public System.Windows.Input.ICommand Command { get; private set; }

        /// <summary>
        /// 열기 명령 실행 가능 여부 확인하기
        /// </summary>
        /// <param name="param">IItemContext or IListContext</param>
        /// <returns>True or False</returns>
        private bool CommandCanExecute(object param)
        {
            try
            {
                // A parameter of any other type, or a list context with no selection, gives null
                // and disables the command.
                IItemContext itemContext = this.GetItemContextFromParam(param);

                if (itemContext == null)
                {
                    return false;
                }

                if (itemContext.SPItem == null)
                {
                    return false;
                }

                if (itemContext.ViewContext == null)
                {
                    return false;
                }

                if (itemContext.ViewContext.ListContext == null)
                {
                    return false;
                }

                if (itemContext.ViewContext.ListContext.SPList == null)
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
        /// 문서 또는 폴더 열기
        /// </summary>
        /// <param name="param">IItemContext or IListContext</param>
        private void CommandExecute(object param)
        {
            try
            {
                // Relies on CommandCanExecute having passed; a parameter that resolves to null
                // throws here and is only logged.
                IItemContext itemContext = this.GetItemContextFromParam(param);

                if (!itemContext.SPItem.IsFolder)
                {
                    ISPList spList = itemContext.ViewContext.ListContext.SPList;
                    ISPItem spItemSelected = itemContext.SPItem;
                    
                    // The extension compare ignores case, so "Mail.MSG" also takes the download
                    // path; a FileRef with no extension gets an empty extension and is opened
                    // directly.
                    if (Path.GetExtension(spItemSelected.FileRef).Equals(".msg", StringComparison.InvariantCultureIgnoreCase) == true)
                    {
                        SPItemCollection spItems = new SPItemCollection();
                        spItems.Add(spItemSelected);

                        IListFeatureService listFeatureService = ServiceLocator.Current.GetInstance<IListFeatureService>();

                        // The download feature is looked up through the list feature service by
                        // its identifier; the result is then opened by OnDownloadCompleted.
                        var feature = listFeatureService.GetFeature("DownloadDocumentsFeature") as DownloadDocumentsFeature;
                        // Each .msg open gets its own unique temporary folder, so repeated opens
                        // of the same file do not collide on the local path.
                        feature.Download(spList, spItems, TempFolderHelper.CreateUniqueTempFolder(), OnDownloadCompleted);
                    }
                    else
                    {
                        OpenDocumentItem openDocumentItem = new OpenDocumentItem(spItemSelected.Title, spItemSelected.FileRef, spList.NavigationModel.WebServiceContract);
                        OpenDocumentService.OpenDocument(openDocumentItem);
                    }
                }
                else
                {
                    ISPList spList = itemContext.ViewContext.ListContext.SPList;
                    ISPItem spItemSelected = itemContext.SPItem;
                    // The list's navigation model is cloned so changing type, name and URL does
                    // not alter the list's own navigation element.
                    ISPNavigationElement navigationElement = spList.NavigationModel.Clone();
                    navigationElement.Type = SPNavigationElementType.Folder;
                    navigationElement.DisplayName = spItemSelected.Title;
                    // FileRef is made root-relative, e.g. "sites/team/Shared Documents/Plans"
                    // becomes "/sites/team/Shared Documents/Plans".
                    navigationElement.Url = String.Format("/{0}", spItemSelected.FileRef);
                    // Navigation happens only when the workspace command accepts this element;
                    // otherwise the call does nothing.
                    if (itemContext.ViewContext.ListContext.WorkspaceContext.NavigateCommand.CanExecute(navigationElement))
                    {
                        itemContext.ViewContext.ListContext.WorkspaceContext.NavigateCommand.Execute(navigationElement);
                    }
                }

            }
            catch (Exception ex)
            {
                DALTETEC.GARSALIX.Infrastructure.Logging.Logger.Current.Log(ex.ToString(), Infrastructure.Logging.Category.General, Infrastructure.Logging.Priority.High);
            }            
        }

        /// <summary>
        /// IListContext에서 IItemContext를 추출해내거나 IItemContext 그대로 반환.
        /// </summary>
        /// <param name="param">IItemContext or IListContext</param>
        /// <returns>IItemContext</returns>
        private IItemContext GetItemContextFromParam(object param)
        {
            // Files take precedence over folders; with three files selected only the first one is
            // returned.
            IItemContext itemContext = null;

            if (param is IItemContext)
            {
                itemContext = (IItemContext)param;
            }
            else if (param is IListContext)
            {
                IListContext listContext = (IListContext)param;
                if (listContext.SelectedViewContext != null)
                {
                    var selectedFiles = listContext.SelectedViewContext.GetSelectedFiles();
                    if (selectedFiles.Count > 0)
                    {
                        itemContext = selectedFiles[0];
                    }
                    else
                    {
                        var selectedFolders = listContext.SelectedViewContext.GetSelectedFolders();
                        if (selectedFolders.Count > 0)
                        {
                            itemContext = selectedFolders[0];
                        }
                    }
                }
            }

            return itemContext;
        }

        /// <summary>
        /// Callback from the download feature; starts a process for the first item whose
        /// IsDownloaded is true and stops there, so at most one file is opened per call.
        /// </summary>
        private void OnDownloadCompleted(IDownloadItemCollection downloadedItems)
        {
            try
            {
                foreach (var downloadedItem in downloadedItems)
                {
                    if (downloadedItem.IsDownloaded)
                    {
                        System.Diagnostics.Process process = new System.Diagnostics.Process();
                        process.EnableRaisingEvents = false;
                        // The local path itself is given as the process file name, so the system
                        // starts the program associated with the file type.
                        process.StartInfo = new System.Diagnostics.ProcessStartInfo(downloadedItem.LocalPath);
                        process.Start();

                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DALTETEC.GARSALIX.Infrastructure.Logging.Logger.Current.Log(ex.ToString(), Infrastructure.Logging.Category.General, Infrastructure.Logging.Priority.High);
            }
        }
    }
}
