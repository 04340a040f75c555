/*
 * Which versioning operation to run, and on which list and items.
 */
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning
{
    public interface IVersioningContext
    {
        VersioningMode Mode { get; set; }
        ISPList SPList { get; set; }
        ISPItemCollection SPItems { get; set; }
    }
}
