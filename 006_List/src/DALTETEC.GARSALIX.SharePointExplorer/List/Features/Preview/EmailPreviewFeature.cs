/*
 * Previews an email file from a list by downloading it to a new temp folder and opening the local
 * copy in a browser control inside a WinForms window. The command parameter is resolved to one
 * item context. That is either the parameter itself, or, for a list context, the first selected
 * file in its selected view, falling back to the first selected folder. The download runs through
 * the DownloadDocumentsFeature found by id in the feature service, with OnDownloadCompleted as its
 * callback, so the window opens only when that feature calls back. The command is always enabled,
 * and failures in either step are logged.
 */
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Preview
{
    using DALTETEC.GARSALIX.Infrastructure.Composition;
    using DALTETEC.GARSALIX.Infrastructure.IO;
    using DALTETEC.GARSALIX.Infrastructure.Localization;
    using DALTETEC.GARSALIX.Infrastructure.Logging;
    using DALTETEC.GARSALIX.Infrastructure.MVVM;
    using DALTETEC.GARSALIX.SharePoint.Client.Controls;
    using DALTETEC.GARSALIX.SharePoint.Client.Models;
    using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download;
    using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Email;
    using DALTETEC.GARSALIX.SharePointExplorer.List.Services;
    using DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Fields.LinkFilename;
    using System;
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Forms;

    public sealed class EmailPreviewFeature : IListFeature
    {
        #region Properties

        public string Id
        {
            get
            {
                return "EmailPreviewFeature";
            }
        }

        public string Title { get; set; }

        /// <summary>
        /// Gets the UI command to invoke this Feature.
        /// </summary>
        public System.Windows.Input.ICommand Command { get; private set; }
        #endregion Properties

        #region Constructors

        public EmailPreviewFeature()
        {
            // Init UI Command.
            Command = new Command(CommandExecute, CommandCanExecute);
        }
        #endregion Constructors

        #region Methods

        private bool CommandCanExecute(object param)
        {
            // Always true, so the command stays enabled even when the parameter yields no item;
            // Execute then does nothing.
            return true;
        }

        private void CommandExecute(object param)
        {
            try
            {
                var itemContext = GetItemContextFromParam(param);
                // Null means the parameter held no usable file or folder, and the command ends
                // without any message.
                if (itemContext != null)
                {
                    // Get current SPList.
                    var spList = itemContext.ViewContext.ListContext.SPList;
                    var spItem = itemContext.SPItem;
                    var spItemCollection = new SPItemCollection();
                    // The download feature takes a collection, so the single item is wrapped in
                    // one.
                    spItemCollection.Add(spItem);

                    // Get DownloadDocumentsFeature.
                    var listFeatureService = ServiceLocator.Current.GetInstance<IListFeatureService>();
                    // The as-cast gives null if the feature is missing or of another type; the
                    // next call then throws NullReferenceException, which the catch logs.
                    var downloadFeature = listFeatureService.GetFeature("DownloadDocumentsFeature") as DownloadDocumentsFeature;

                    // Download the selected item into a new temp folder, then pass this temp folder to the OnDownloadCompleted callback.
                    downloadFeature.Download(spList, spItemCollection, TempFolderHelper.CreateUniqueTempFolder(), new Action<IDownloadItemCollection>(OnDownloadCompleted));
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex);
            }
        }

        private void OnDownloadCompleted(IDownloadItemCollection downloadedItems)
        {
            try
            {
                // Preview email file.
                Form form = new Form();
                // The window has a fixed 1024 by 768 size, and the browser is docked to fill it.
                form.Width = 1024;
                form.Height = 768;
                var browser = new BrowserBase();
                browser.PreAuthenticate = true;
                browser.Dock = DockStyle.Fill;
                form.Controls.Add(browser);
                // Only index 0 is read, matching the single item put into the collection before
                // the download; its LocalPath is opened as a local file.
                browser.Navigate(downloadedItems[0].LocalPath);
                // Show is modeless, so the callback returns while the window stays open.
                form.Show();
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex);
            }
        }

        /// <summary>
        /// Returns null when param is neither context type, when the list context has no selected
        /// view, or when no file or folder is selected.
        /// </summary>
        private IItemContext GetItemContextFromParam(object param)
        {
            IItemContext itemContext = null;

            // Get IItemContext object if file or folder was selected.
            if (param is IItemContext)
            {
                itemContext = (IItemContext)param;
            }

            // Or default to get the first IItemContext object from the selected view context if file or folder was not selected.
            else if (param is IListContext)
            {
                IListContext listContext = (IListContext)param;
                if (listContext.SelectedViewContext != null)
                {
                    // Files take precedence: a folder is used only when no file is selected, so a
                    // selection of folder F and files a, b gives a, the first in GetSelectedFiles
                    // order.
                    var selectedItemContextList = listContext.SelectedViewContext.GetSelectedFiles();
                    if (selectedItemContextList.Count > 0)
                    {
                        itemContext = selectedItemContextList[0];
                    }
                    else
                    {
                        var selectedFolderContextList = listContext.SelectedViewContext.GetSelectedFolders();
                        if (selectedFolderContextList.Count > 0)
                        {
                            itemContext = selectedFolderContextList[0];
                        }
                    }
                }
            }
            return itemContext;
        }
        #endregion Methods
    }
}
