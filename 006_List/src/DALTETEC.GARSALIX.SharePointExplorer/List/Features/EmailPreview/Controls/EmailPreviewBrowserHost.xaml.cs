/*
 * Hosts an email preview browser inside this control and keeps the preview in step with the
 * selected item. Navigate either shows the item's PreviewUrl at once or, when no URL exists yet,
 * starts the item's download and waits for its PreviewUrl change notification. At most one item is
 * waited on at a time, held in pendingItem. EnsureBrowserAndShowPreview disposes the current
 * browser and builds a new one for every real URL. Loaded creates the first browser and Unloaded
 * disposes the browser and the host, so the control is not meant to be shown again after
 * unloading.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.EmailPreview.ViewModels;
using System.ComponentModel;
using DALTETEC.GARSALIX.SharePoint;
using DALTETEC.GARSALIX.SharePoint.WebServices;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.EmailPreview.Controls
{
    /// <summary>
    /// Interaction logic for EmailPreviewBrowserHost.xaml
    /// </summary>
    public partial class EmailPreviewBrowserHost : UserControl
    {
        /// <summary>
        /// Current browser control placed in PART_Host; null before Loaded, after Unloaded, and
        /// after a navigation to "about:blank".
        /// </summary>
        private EmailPreviewBrowser browser;
        /// <summary>
        /// Item whose PreviewUrl is still awaited; this control stays subscribed to its
        /// PropertyChanged until the URL arrives or another Navigate call replaces it.
        /// </summary>
        private EmailPreviewItemViewModel pendingItem;
        public EmailPreviewBrowserHost()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(EmailPreviewBrowserHost_Loaded);
            this.SizeChanged += new SizeChangedEventHandler(EmailPreviewBrowserHost_SizeChanged);
            this.Unloaded += new RoutedEventHandler(EmailPreviewBrowserHost_Unloaded);
        }

        public void Navigate(EmailPreviewItemViewModel item)
        {
            // Drop any earlier wait first, so a late download of a previously selected item cannot
            // replace the preview of the new one.
            if (pendingItem != null)
            {
                pendingItem.PropertyChanged -= new PropertyChangedEventHandler(item_PropertyChanged);
                pendingItem = null;
            }

            if (item != null)
            {
                if (String.IsNullOrWhiteSpace(item.PreviewUrl))
                {
                    // Clears the old preview while the file is fetched; "about:blank" disposes the
                    // browser and creates no new one.
                    this.EnsureBrowserAndShowPreview("about:blank");
                    // Subscribe before starting the download, so a PreviewUrl change raised during
                    // Execute is not missed.
                    item.PropertyChanged += new PropertyChangedEventHandler(item_PropertyChanged);
                    pendingItem = item;
                    if (item.DownloadAsyncCommand.CanExecute(null))
                    {
                        // 실제 미리보기용 파일이 다운로드 되지 않았으면, 우선 다운로드 하도록 함
                        item.DownloadAsyncCommand.Execute(null);
                    }
                }
                else
                {
                    // http:, https:로 시작하지 않으면 NavigateInNewWindow를 true로 해줌.
                    this.EnsureBrowserAndShowPreview(item.PreviewUrl, item.SPList.NavigationModel.WebServiceContract);
                }
            }
            else
            {
                // A null item only clears the preview.
                this.EnsureBrowserAndShowPreview("about:blank");
            }
        }

        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a PreviewUrl change matters; other property changes keep the subscription.
            if (e.PropertyName == "PreviewUrl")
            {
                ((EmailPreviewItemViewModel)sender).PropertyChanged -= new PropertyChangedEventHandler(item_PropertyChanged);
                // An item that is no longer pending is ignored; its handler was removed just
                // above, so it will not call again.
                if (sender != pendingItem)
                {
                    return;
                }
                pendingItem = null;
                // Reaches EnsureBrowserAndShowPreview without a web service contract, so the
                // browser's WebServiceContract stays null on this path.
                this.EnsureBrowserAndShowPreview(((EmailPreviewItemViewModel)sender).PreviewUrl);
            }
        }

        private void EmailPreviewBrowserHost_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Detached on first run so the browser is created only once even if the control is
                // loaded again.
                this.Loaded -= new RoutedEventHandler(EmailPreviewBrowserHost_Loaded);

                browser = new EmailPreviewBrowser();
                browser.PreAuthenticate = true;
                browser.Dock = System.Windows.Forms.DockStyle.Fill;
                this.PART_Host.Child = browser;
                this.PART_Host.ClipToBounds = true;
            }
            catch (Exception ex)
            {
                DALTETEC.GARSALIX.Infrastructure.Logging.Logger.Current.Log(ex);
            }
        }


        private void EmailPreviewBrowserHost_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Disposes the browser and the host element itself and empties Content; after this the
        /// control has nothing left to display.
        /// </summary>
        private void EmailPreviewBrowserHost_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Unloaded -= new RoutedEventHandler(EmailPreviewBrowserHost_Unloaded);

                if (browser != null)
                {
                    if (browser.Parent != null)
                    {
                        browser.Parent.Controls.Remove(browser);
                    }

                    browser.Dispose();
                    browser = null;

                    this.PART_Host.Child = null;
                    this.PART_Host.Dispose();
                    this.Content = null;
                }
            }
            catch (Exception ex)
            {
                DALTETEC.GARSALIX.Infrastructure.Logging.Logger.Current.Log(ex);
            }
        }

        /// <summary>
        /// Replaces the browser on every call: the old one is removed from its parent and disposed,
        /// and a new one is created only for a URL other than "about:blank".
        /// </summary>
        private void EnsureBrowserAndShowPreview(string url, IWebServiceContract webServiceContract = null)
        {
            try
            {
                if (browser != null)
                {
                    if (browser.Parent != null)
                    {
                        browser.Parent.Controls.Remove(browser);
                    }

                    browser.Dispose();
                    browser = null;
                }

                if (url != "about:blank")
                {
                    browser = new EmailPreviewBrowser();
                    browser.PreAuthenticate = true;
                    // The "as" cast keeps only a WebServiceContract instance; any other
                    // IWebServiceContract implementation becomes null here.
                    browser.WebServiceContract = webServiceContract as WebServiceContract;
                    // Any URL not starting with "http" (which also covers "https") is opened with
                    // NavigateInNewWindow set; for example a local path such as "C:\Temp\mail.htm"
                    // sets it to true.
                    browser.NavigateInNewWindow = !url.StartsWith("http", StringComparison.OrdinalIgnoreCase);
                    browser.Dock = System.Windows.Forms.DockStyle.Fill;
                    this.PART_Host.Child = browser;
                    this.PART_Host.ClipToBounds = true;
                    browser.Navigate(url);
                }
            }
            catch (Exception ex)
            {
                DALTETEC.GARSALIX.Infrastructure.Logging.Logger.Current.Log(ex);
            }
        }
    }
}
