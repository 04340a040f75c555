/*
 * Wraps one group-by field of a view's query so the UI can bind to it, and raises a change notice
 * for SPQueryGroupByField only when a different object is assigned.
 */
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels
{
    public class QueryGroupByFieldViewModel : Infrastructure.MVVM.ViewModel
    {
        public QueryGroupByFieldViewModel(ISPQueryGroupByField spQueryGroupByField)
        {
            this.SPQueryGroupByField = spQueryGroupByField;
        }

        #region Public Properties

        private ISPQueryGroupByField spQueryGroupByField;
        public ISPQueryGroupByField SPQueryGroupByField
        {
            get { return this.spQueryGroupByField; }
            set
            {
                // The property type is an interface, so this is a reference comparison: an equal
                // but separate instance still counts as a change.
                if (this.spQueryGroupByField != value)
                {
                    this.spQueryGroupByField = value;
                    this.NotifyPropertyChanged("SPQueryGroupByField");
                }
            }
        }

        #endregion
    }
}
