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
        }

        public ViewViewModel View { get; private set; }

        public ItemsSource<ItemCollectionPage> Pages { get; private set; }

        /// <summary>Gets whether SharePoint has a further page.</summary>
        public Boolean HasNextPage
        {
            get { return this.Pages.Count > 0 && !String.IsNullOrEmpty(this.Pages[this.Pages.Count - 1].PagePosition); }
        }

        public void AddPage(String itemCount, String nextPagePosition)
        {
            this.Pages.Add(new ItemCollectionPage { ItemCount = itemCount, PagePosition = nextPagePosition });
            this.NotifyPropertyChanged("HasNextPage");
        }

        public void Reset()
        {
            this.Pages.Clear();
            this.NotifyPropertyChanged("HasNextPage");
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
