/*
 * Shared upload state: target list and item, an item id, a flag to fetch the last created item,
 * and extra data.
 */
using System;
using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload
{
    public interface IUploadContext
    {
        ISPList SPList { get; set; }
        ISPItem SPItem { get; set; }

        string SPItemId { get; set; }
        bool GetLastCreatedSPItem { get; set; }

        Object Data { get; set; }
    }
}
