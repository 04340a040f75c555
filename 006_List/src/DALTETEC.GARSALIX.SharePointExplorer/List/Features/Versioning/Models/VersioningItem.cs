/*
 * Holds a list item together with the version number and check-in comment used for a check-in;
 * both strings are empty when not loaded from the server.
 */
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Services;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Models
{
    public class VersioningItem : IVersioningItem
    {
        public VersioningItem(ISPItem spItem, string versionNumber, string versionComment)
        {
            this.SPItem = spItem;
            this.VersionNumber = versionNumber;
            this.VersionComment = versionComment;
        }

        public ISPItem SPItem { get; set; }
        public string VersionNumber { get; set; }
        public string VersionComment { get; set; }
    }
}
