/*
 * Describes a local file queued for upload, splitting its name into a body and an extension and
 * attaching itself to the parent item's children when a parent is given.
 */
using System.Collections.Generic;
using System.IO;
using DALTETEC.GARSALIX.Infrastructure.Extensions;
using DALTETEC.GARSALIX.Infrastructure.IO;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Models
{
    public class UploadFileItem : UploadItemBase
    {
        #region Constructors
        /// <summary>
        /// Takes the name and the local path from the same filePath, e.g. C:\docs\report.pdf gives
        /// body report and extension .pdf, and it also runs TryParseCounterFromNameBody.
        /// </summary>
        public UploadFileItem(string filePath, string defaultNameBody, string rootFolderUrl, IUploadItem parent)
        {
            this.NameBody = Path.GetFileNameWithoutExtension(filePath);
            this.TryParseCounterFromNameBody();
            this.Extension = Path.GetExtension(filePath);
            this.LocalPath = filePath;
            this.DefaultNameBody = defaultNameBody;
            this.RootFolderUrl = rootFolderUrl;
            this.Parent = parent;

            if (this.Parent != null)
                this.Parent.Children.Add(this);
        }

        /// <summary>
        /// Keeps the display name separate from localPath and does not run
        /// TryParseCounterFromNameBody.
        /// </summary>
        public UploadFileItem(string fileName, string defaultNameBody, string rootFolderUrl, string localPath, IUploadItem parent)
        {
            this.NameBody = Path.GetFileNameWithoutExtension(fileName);
            this.Extension = Path.GetExtension(fileName);
            this.DefaultNameBody = defaultNameBody;
            this.LocalPath = localPath;
            this.RootFolderUrl = rootFolderUrl;
            this.Parent = parent;
            
            if (parent != null)
                parent.Children.Add(this);
        }
        #endregion
    }
}
