using DALTETEC.GARSALIX.Infrastructure.MVVM;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels
{
    /// <summary>
    /// The search of a view: its search conditions live in the view's query (SearchWhereFields).
    /// </summary>
    public class ItemCollectionFinderViewModel : ViewModel
    {
        public ItemCollectionFinderViewModel(ViewViewModel view)
        {
            this.View = view;
        }

        public ViewViewModel View { get; private set; }

        public void Reset()
        {
            if (this.View.Query != null)
            {
                this.View.Query.SearchWhereFields.Clear();
            }
        }
    }
}
