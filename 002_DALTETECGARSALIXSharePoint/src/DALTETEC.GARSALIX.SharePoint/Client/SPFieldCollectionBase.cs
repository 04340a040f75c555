using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePoint.Client.Models;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a collection of Field objects.
    /// </summary>
    public interface ISPFieldCollection : ICollection<ISPField>
    {
        /// <summary>
        /// Verifies that the field exists in the collection.
        /// </summary>
        /// <param name="internalName">The unique ID of the field to verify.</param>
        /// <returns>true if field exist in the collection.</returns>
        bool Contains(string internalName);

        /// <summary>
        /// Positional access; the string indexer below looks fields up by internal name instead.
        /// </summary>
        ISPField this[int index] { get; set; }

        /// <summary>
        /// This indexer is get-only, unlike the int indexer. It is keyed by internal name, the same
        /// key that Contains(string) takes.
        /// </summary>
        ISPField this[string internalName] { get; }
    }
}
