using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a document recently used by the current user.
    /// </summary>
    public interface ISPRecentDocument
    {
        ISPResource DocIconResource { get; set; }

        ICollection<string> PropertyNames { get; }

        /// <summary>
        /// Values are untyped objects keyed by property name; PropertyNames lists the names
        /// present.
        /// </summary>
        object this[string propertyName] { get; set; }
    }
}
