/*
 * One SharePoint item with the version number and comment used for versioning.
 */
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning
{
    public interface IVersioningItem
    {
        ISPItem SPItem { get; set; }

        string VersionNumber { get; set; }
        string VersionComment { get; set; }
    }
}
