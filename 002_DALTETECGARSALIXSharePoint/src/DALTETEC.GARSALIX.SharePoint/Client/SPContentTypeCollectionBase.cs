using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a collection of Content Type objects.
    /// </summary>
    public interface ISPContentTypeCollection : ICollection<ISPContentType>
    {
        /// <summary>
        /// Positional access by index, which the ICollection members do not offer.
        /// </summary>
        ISPContentType this[int index] { get; set; }
    }
}
