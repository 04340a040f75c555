/*
 * Shows a viewer URL in a Windows Forms browser hosted inside a workspace dialog and keeps the
 * dialog sized to its parent. The constructor only stores the URL and service contract and hooks
 * Loaded, Unloaded and SizeChanged; the browser is built on the first Loaded event and disposed
 * together with its host on unload. Resizes of the parent Window reapply the 80 percent size rule,
 * with the invalidatingSize flag keeping InvalidateSize from re-entering while it forces layout
 * passes.
 */
using System;
using System.Collections.Generic;
using DALTETEC.GARSALIX.Infrastructure;
using DALTETEC.GARSALIX.Infrastructure.Converters;
using DALTETEC.GARSALIX.Infrastructure.Extensions;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.Threading;
using DALTETEC.GARSALIX.Infrastructure.Controls;
using DALTETEC.GARSALIX.SharePoint.WebServices;
using DALTETEC.GARSALIX.SharePoint;
using System.Windows;
using Forms = System.Windows.Forms;
using System.Windows.Controls;
using System.Windows.Threading;
using Window = DALTETEC.GARSALIX.Infrastructure.Controls.Window;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.Vizit.Controls {
    /// <summary>
    /// Interaction logic for VizitViewerDialog.xaml
    /// </summary>
    public partial class VizitViewerDialog : WorkspaceDialog {
        private string url = null;
        private IWebServiceContract webServiceContract = null;
        private VizitViewerBrowser browser = null;

        private Window window = null;
        private bool invalidatingSize = false;
        /// <summary>
        /// Shared no-op used to pump the dispatcher up to Render priority.
        /// </summary>
        private static Action EmptyDelegate = delegate() { };

        public VizitViewerDialog(string viewerUrl, IWebServiceContract webServiceContract) {

            this.url = viewerUrl;
            this.webServiceContract = webServiceContract;

            this.Loaded += new RoutedEventHandler(VizitViewerDialog_Loaded);
            this.Unloaded += new RoutedEventHandler(VizitViewerDialog_Unloaded);
            this.SizeChanged += new SizeChangedEventHandler(VizitViewerDialog_SizeChanged);

            InitializeComponent();

        }

        private void VizitViewerDialog_SizeChanged(object sender, SizeChangedEventArgs e) {
            try {
                if (browser != null) {
                    // hide the browser if the dialog is too small, fixes browser rendering glitches when viewer dialog is downsized via window borders
                    if (this.ActualWidth < 150 || this.ActualHeight < 150) {
                        PART_Host.Visibility = System.Windows.Visibility.Hidden;
                    } else {
                        if (PART_Host.Visibility != System.Windows.Visibility.Visible)
                            PART_Host.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            } catch (Exception ex) {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Medium);
            }
        }

        private void VizitViewerDialog_Loaded(object sender, RoutedEventArgs e) {
            try {
                // Detached first so a later Loaded event, such as after re-parenting, does not
                // build a second browser.
                this.Loaded -= new RoutedEventHandler(VizitViewerDialog_Loaded);

                browser = new VizitViewerBrowser();
                browser.PreAuthenticate = true;
                // The browser needs the concrete contract type; any other implementation throws
                // here and the failure is only logged at Debug level.
                browser.WebServiceContract = (DALTETEC.GARSALIX.SharePoint.WebServices.WebServiceContract)this.webServiceContract;

                browser.Dock = Forms.DockStyle.Fill;

                this.PART_Host.Child = browser;
                this.PART_Host.ClipToBounds = true;

                // If no parent Window is found, size tracking never starts and UpdateSize does
                // nothing.
                window = this.GetParent<Window>();

                if (window != null)
                    window.SizeChanged += window_SizeChanged;

                this.UpdateSize();

                browser.Navigate(this.url);

            } catch (Exception ex) {
                Logger.Current.Log(ex.ToString(), Category.Debug, Priority.Medium);
            }
        }

        private void VizitViewerDialog_Unloaded(object sender, RoutedEventArgs e) {
            try {
                this.Unloaded -= new RoutedEventHandler(VizitViewerDialog_Unloaded);
                this.SizeChanged -= new SizeChangedEventHandler(VizitViewerDialog_SizeChanged);

                if (window != null)
                    window.SizeChanged -= window_SizeChanged;

                if (browser != null) {
                    // The control is removed from its Windows Forms parent before disposal;
                    // afterwards the host and content are cleared, so the dialog cannot show the
                    // viewer again.
                    if (browser.Parent != null)
                        browser.Parent.Controls.Remove(browser);

                    browser.Dispose();
                    browser = null;

                    PART_Host.Child = null;

                    PART_Host.Dispose();

                    Content = null;
                }

            } catch (Exception ex) {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Medium);
            }
        }

        private void window_SizeChanged(object sender, SizeChangedEventArgs e) {
            // Skipped while InvalidateSize is running so that size changes it causes do not
            // re-enter it.
            if (window != null && !invalidatingSize) {

                this.InvalidateSize();
                this.UpdateSize();
            }
        }

        private FrameworkElement GetParentElement() {
            return this.Parent as FrameworkElement;
        }

        private Window GetWorkspaceWindow() {
            return this.GetParent<Window>();
        }

        private void InvalidateSize() {

            if (!this.invalidatingSize) {
                this.invalidatingSize = true;

                // Temporarily reset the maximum allowed size, 
                // so the original Window maximum size do not disturb the internal layout measurement.
                MaxWidth = 0;
                MaxHeight = 0;

                // Invoking an empty delegate at Render priority blocks until queued dispatcher
                // work at that priority or higher, including layout, has run, so each max size
                // takes effect before the next step.
                DispatcherHelper.CurrentDispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);

                // Reset back the maximum allowed size to let the main window maximize.
                MaxWidth = Double.PositiveInfinity;
                MaxHeight = Double.PositiveInfinity;

                DispatcherHelper.CurrentDispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);

                this.invalidatingSize = false;

            }
        }

        private void UpdateSize() {

            if (window != null) {

                FrameworkElement parent = this.GetParentElement();

                if (parent != null) {
                    // Minimum is 80 percent of the parent's current size; a 1000 x 600 parent
                    // gives 800 x 480.
                    this.MinWidth = parent.ActualWidth * 0.8;
                    this.MinHeight = parent.ActualHeight * 0.8;

                    // While maximize is available, max is pinned to min so the dialog stays at
                    // exactly that size; otherwise it may grow without bound.
                    if (this.MaximizeCommandCanExecute(null)) {
                        MaxWidth = MinWidth;
                        MaxHeight = MinHeight;
                    } else {
                        MaxWidth = Double.PositiveInfinity;
                        MaxHeight = Double.PositiveInfinity;
                    }
                }
            }
        }

        /// <summary>
        /// Lets the base dialog trigger the same relayout and 80 percent sizing as a window resize.
        /// </summary>
        protected override void InvalidateSizeEx() {
            this.InvalidateSize();
            this.UpdateSize();
        }
    }
}
