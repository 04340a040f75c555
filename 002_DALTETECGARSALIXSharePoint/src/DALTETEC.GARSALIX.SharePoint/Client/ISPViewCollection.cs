using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a collection of list views.
    /// </summary>
    public interface ISPViewCollection : ICollection<ISPView>
    {
        ISPView this[int index] { get; set; }

        /// <summary>
        /// This reorders the collection, so indexes taken before the call may point to other views
        /// afterwards.
        /// </summary>
        void Sort();
    }
}
