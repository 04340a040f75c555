using System;
using DALTETEC.GARSALIX.Infrastructure.MVVM;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels
{
    /// <summary>
    /// The pages loaded so far for a view: each page keeps the position SharePoint returned to load the next page.
    /// </summary>
    public class ItemCollectionPaginatorViewModel : ViewModel
    {
        public ItemCollectionPaginatorViewModel(ViewViewModel view)
        {
            this.View = view;
            this.Pages = new ItemsSource<ItemCollectionPage>();
            this.NextPageCommand = new Command(this.NextPageCommandExecute, this.NextPageCommandCanExecute);
        }

        public ViewViewModel View { get; private set; }

        public ItemsSource<ItemCollectionPage> Pages { get; private set; }

        /// <summary>Gets whether SharePoint has a further page.</summary>
        public Boolean HasNextPage
        {
            // A null or empty position on the last page means SharePoint has no more items.
            get { return this.Pages.Count > 0 && !String.IsNullOrEmpty(this.Pages[this.Pages.Count - 1].PagePosition); }
        }

        /// <summary>Gets the command that loads the next page after the items loaded so far.</summary>
        public Command NextPageCommand { get; private set; }

        public void AddPage(String itemCount, String nextPagePosition)
        {
            this.Pages.Add(new ItemCollectionPage { ItemCount = itemCount, PagePosition = nextPagePosition });
            // HasNextPage is computed, so it is raised by hand after every change to Pages.
            this.NotifyPropertyChanged("HasNextPage");
        }

        public void Reset()
        {
            this.Pages.Clear();
            this.NotifyPropertyChanged("HasNextPage");
        }

        private Boolean NextPageCommandCanExecute(Object param)
        {
            // Disabled while a load runs, so the same position is not requested twice.
            return this.HasNextPage && !this.View.IsBusy && this.View.LoadItemsCommand.CanExecute(null);
        }

        private void NextPageCommandExecute(Object param)
        {
            // LoadItemsCommand asks for the page after the position of the last page and adds its items to the view's.
            this.View.IsBusy = true;
            this.View.LoadItemsCommand.Execute(null);
        }

        /// <summary>A loaded page.</summary>
        public class ItemCollectionPage
        {
            public String ItemCount { get; set; }

            /// <summary>The ListItemCollectionPositionNext that loads the page after this one.</summary>
            public String PagePosition { get; set; }
        }
    }
}
