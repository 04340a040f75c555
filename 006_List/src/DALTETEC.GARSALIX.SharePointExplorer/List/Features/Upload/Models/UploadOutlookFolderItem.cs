/*
 * Describes a folder node for an upload tree, marked IsFolder and given its own empty Children
 * collection, so items later constructed with it as parent can add themselves.
 */
using System.Collections.Generic;
using DALTETEC.GARSALIX.Infrastructure.Extensions;
using DALTETEC.GARSALIX.Infrastructure.IO;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Models
{
    public class UploadOutlookFolderItem : UploadItemBase
    {
        #region Constructors
        public UploadOutlookFolderItem(string folderName, string defaultNameBody, string rootFolderUrl, IUploadItem parent)
        {
            this.IsFolder = true;
            this.Children = new UploadItemCollection();

            this.NameBody = folderName;
            this.DefaultNameBody = defaultNameBody;
            // DefaultNameBody is assigned before TryParseCounterFromNameBody runs.
            this.TryParseCounterFromNameBody();
            this.RootFolderUrl = rootFolderUrl;
            this.Parent = parent;

            if (this.Parent != null)
                this.Parent.Children.Add(this);
        }        
        #endregion
    }
}
