/*
 * Wraps a query order-by field so a view can bind to it. Replacing SPQueryOrderByField raises
 * PropertyChanged only when a different instance is assigned, and the constructor goes through the
 * same setter.
 */
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels
{
    public class QueryOrderByFieldViewModel : Infrastructure.MVVM.ViewModel
    {
        public QueryOrderByFieldViewModel(ISPQueryOrderByField spQueryOrderByField)
        {
            this.SPQueryOrderByField = spQueryOrderByField;
        }

        #region Public Properties

        private ISPQueryOrderByField spQueryOrderByField;
        public ISPQueryOrderByField SPQueryOrderByField
        {
            get { return this.spQueryOrderByField; }
            set
            {
                if (this.spQueryOrderByField != value)
                {
                    this.spQueryOrderByField = value;
                    this.NotifyPropertyChanged("SPQueryOrderByField");
                }
            }
        }



        #endregion
    }
}
