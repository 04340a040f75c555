/*
 * Indexed collection of upload items with in-order stepping through GetNext, and Split to break it
 * into a list of smaller collections.
 */
using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload
{
    public interface IUploadItemCollection : ICollection<IUploadItem>
    {
        IUploadItem this[int index] { get; set; }
        
        int IndexOf(IUploadItem item);
        IUploadItem GetNext(IUploadItem item);
   
        List<IUploadItemCollection> Split(int count);
    }
}
