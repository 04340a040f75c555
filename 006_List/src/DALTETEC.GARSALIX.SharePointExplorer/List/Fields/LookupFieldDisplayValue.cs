/*
 * Defines display values for lookup fields: one class for a single looked-up entry with a title,
 * and one holding a collection of those entries. Both raise change notifications when a property
 * is replaced.
 */
using System.Collections.Generic;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Fields
{
    public class LookupFieldDisplayValueItem : FieldDisplayValue
    {
        private string title;

        public string Title
        {
            get
            {
                return this.title;
            }
            set
            {
                if (this.title != value)
                {
                    this.title = value;
                    this.NotifyPropertyChanged("Title");
                }
            }
        }
    }    

    public class LookupFieldDisplayValue : FieldDisplayValue
    {
        public LookupFieldDisplayValue()
        {
            // Starts with an empty collection, so Items is not null unless a caller later assigns
            // null.
            this.Items = new ItemsSource<LookupFieldDisplayValueItem>();
        }

        private ItemsSource<LookupFieldDisplayValueItem> items;

        public ItemsSource<LookupFieldDisplayValueItem> Items
        {
            get
            {
                return this.items;
            }
            set
            {
                // Reference comparison; adding entries to the existing collection does not go
                // through this setter and raises no Items notification here.
                if (this.items != value)
                {
                    this.items = value;
                    this.NotifyPropertyChanged("Items");
                }
            }
        }
    }    
}
