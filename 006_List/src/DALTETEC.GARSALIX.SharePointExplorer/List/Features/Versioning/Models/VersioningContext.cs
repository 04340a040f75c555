/*
 * Holds the inputs for a versioning run: the chosen mode, the target list and the items within it
 * to process.
 */
using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Models
{
    public class VersioningContext : IVersioningContext
    {
        public VersioningContext()
        {            
        }

        public VersioningMode Mode { get; set; }
        
        public ISPList SPList { get; set; }

        public ISPItemCollection SPItems { get; set; }
    }
}
