/*
 * Shows a preview of the first file selected in the list view that serves as this pane's
 * DataContext. The pane watches that view's Selection and turns the first selected file into an
 * EmailPreviewItemViewModel, then navigates PART_HOST to it. The Selection subscription moves
 * whenever the DataContext changes. It is set up again on Loaded and dropped on Unloaded, so the
 * pane watches at most one view at a time. When no item with an SPItem is current, the host is
 * hidden and PART_Message is shown instead.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using System.ComponentModel;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.EmailPreview.ViewModels;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.EmailPreview.Views
{
    /// <summary>
    /// Interaction logic for EmailPreviewPane.xaml
    /// </summary>
    public partial class EmailPreviewPane : UserControl, INotifyPropertyChanged
    {
        public EmailPreviewPane()
        {
            this.InitializeComponent();

            // Unloaded removes the DataContextChanged and Unloaded handlers, and Loaded adds them
            // back, so the pane can be unloaded and reloaded.
            this.Loaded += EmailPreviewPane_Loaded;
            this.DataContextChanged += EmailPreviewPane_DataContextChanged;
            this.Unloaded += EmailPreviewPane_Unloaded;
        }

        #region INotifyPropertyChanged Members

        private void NotifyPropertyChanged(string propertyName)
        {
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion INotifyPropertyChanged Members

        public ViewViewModel ParentView { get; private set; }

        EmailPreviewItemViewModel currentItem;
        public EmailPreviewItemViewModel CurrentItem
        {
            get { return this.currentItem; }
            // Navigation and change notification happen only for a different instance. Visibility
            // is refreshed on every set, even when the same value is assigned again.
            set
            {
                if (this.currentItem != value)
                {
                    this.currentItem = value;
                    this.NotifyPropertyChanged("CurrentItem");
                    // When the value is null, PART_HOST is navigated to null.
                    this.PART_HOST.Navigate(this.CurrentItem);
                }

                this.UpdateMessageVisibility();
            }
        }

        private void UpdateMessageVisibility()
        {
            // Does nothing while PART_Message is absent.
            if (this.PART_Message != null)
            {
                if (this.CurrentItem != null && this.CurrentItem.SPItem != null)
                {
                    this.PART_Message.Visibility = Visibility.Collapsed;
                    this.PART_HOST.Visibility = Visibility.Visible;
                }
                else
                {
                    this.PART_HOST.Visibility = Visibility.Collapsed;
                    this.PART_Message.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Detaches from the old view before attaching to the new one, so only one Selection is
        /// observed. Passing the current view again does nothing, which avoids a second
        /// subscription.
        /// </summary>
        private void SetParentView(ViewViewModel newView)
        {
            if (this.ParentView != newView)
            {
                if (this.ParentView != null)
                {
                    this.ParentView.Selection.CollectionChanged -= ParentView_Selection_CollectionChanged;
                }

                this.ParentView = newView;
                if (this.ParentView != null)
                {
                    // Runs the handler once before subscribing, so any selection the view already
                    // has is previewed at once; the handler ignores its arguments.
                    ParentView_Selection_CollectionChanged(this.ParentView, EventArgs.Empty);
                    this.ParentView.Selection.CollectionChanged += ParentView_Selection_CollectionChanged;
                }
            }
        }

        private void EmailPreviewPane_DataContextChanged(object sender, 
            DependencyPropertyChangedEventArgs e)
        {
            this.SetParentView(this.DataContext as ViewViewModel);
        }

        private void EmailPreviewPane_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing before adding keeps each handler attached exactly once, however many times
            // Loaded fires.
            this.DataContextChanged -= EmailPreviewPane_DataContextChanged;
            this.DataContextChanged += EmailPreviewPane_DataContextChanged;
            this.Unloaded -= EmailPreviewPane_Unloaded;
            this.Unloaded += EmailPreviewPane_Unloaded;

            this.SetParentView(this.DataContext as ViewViewModel);
        }

        private void EmailPreviewPane_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clearing the parent view unhooks the Selection handler, so an unloaded pane stops
            // reacting to selection changes.
            this.SetParentView(null);

            this.DataContextChanged -= EmailPreviewPane_DataContextChanged;
            this.Unloaded -= EmailPreviewPane_Unloaded;
        }

        /// <summary>
        /// Only the first selected file is previewed. An empty selection or a null first item sets
        /// CurrentItem to null, which hides the host. Any exception is logged, and CurrentItem then
        /// keeps its old value.
        /// </summary>
        private void ParentView_Selection_CollectionChanged(object sender, EventArgs e)
        {
            try
            {
                EmailPreviewItemViewModel newModel = null;

                var items = this.ParentView.GetSelectedFiles();
                if (items.Any() == true)
                {
                    var item = items.ElementAt(0);

                    if (item != null)
                    {
                        // Item ids are compared ignoring case. For example, "ab12" and "AB12"
                        // count as the same item, so the current model is kept rather than
                        // rebuilt.
                        if (this.CurrentItem != null &&
                            this.CurrentItem.SPItem.Id.Equals(item.SPItem.Id, StringComparison.OrdinalIgnoreCase) == true)
                        {
                            newModel = this.CurrentItem;
                        }
                        else
                        {
                            newModel = new EmailPreviewItemViewModel(this.ParentView.List.SPList,
                                    item.SPItem, this.ParentView.TempFolderPath);
                        }
                    }
                }

                // Assigning the same instance does not navigate again, but it still refreshes
                // visibility.
                this.CurrentItem = newModel;
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex);
            }
        }

    }
}
