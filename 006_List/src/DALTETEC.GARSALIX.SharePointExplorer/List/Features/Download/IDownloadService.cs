/*
 * Downloads the file described by one download item; the token lets a caller cancel it.
 */
using System.Collections.Generic;
using System.Threading;
using DALTETEC.GARSALIX.SharePoint;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download
{
    public interface IDownloadService
    {
        void Download(IDownloadItem downloadItem, CancellationToken cancellationToken);
    }
}
