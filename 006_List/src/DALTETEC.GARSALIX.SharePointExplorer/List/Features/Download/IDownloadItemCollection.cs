/*
 * Indexed collection of download items; IndexOf and GetNext let a caller step from one item to the
 * following one.
 */
using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download
{
    public interface IDownloadItemCollection : ICollection<IDownloadItem>
    {
        IDownloadItem this[int index] { get; set; }
        int IndexOf(IDownloadItem item);
        IDownloadItem GetNext(IDownloadItem item);
    }
}
