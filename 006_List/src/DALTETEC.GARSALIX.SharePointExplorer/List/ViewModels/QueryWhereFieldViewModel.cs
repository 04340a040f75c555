/*
 * Wraps a query where-field so a view can bind to it, raising a change notification when the
 * wrapped field is replaced.
 */
using System.Collections.Generic;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.List.Fields;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels
{
    public class QueryWhereFieldViewModel : ViewModel
    {
        public QueryWhereFieldViewModel(ISPQueryWhereField spQueryWhereField)
        {
            this.SPQueryWhereField = spQueryWhereField;
        }

        private ISPQueryWhereField spQueryWhereField;

        public ISPQueryWhereField SPQueryWhereField
        {
            get
            {
                return this.spQueryWhereField;
            }
            set
            {
                // Reference comparison, so reassigning the same instance raises no notification.
                if (this.spQueryWhereField != value)
                {
                    this.spQueryWhereField = value;
                    this.NotifyPropertyChanged("SPQueryWhereField");
                }
            }
        }
    }  
}
