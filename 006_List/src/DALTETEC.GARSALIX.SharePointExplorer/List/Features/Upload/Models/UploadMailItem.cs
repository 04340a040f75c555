using System;
using DALTETEC.GARSALIX.Outlook;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Models
{
    /// <summary>
    /// An Outlook item uploaded as a .msg file: its name is the item's subject (or the default name) between the
    /// configured prefix and suffix; the file is saved from Outlook to <see cref="UploadItemBase.LocalPath"/> when uploaded.
    /// </summary>
    public class UploadMailItem : UploadItemBase
    {
        #region Constructors

        /// <summary>
        /// The subject becomes the name body, or the default name body when the subject is null or
        /// white space. The extension is always ".msg". When a parent is given, the item adds
        /// itself to the parent's Children.
        /// </summary>
        public UploadMailItem(OutlookItemInfo outlookItemInfo, string defaultNameBody, string prefix, string suffix,
            string rootFolderUrl, string localPath, IUploadItem parent)
            : base()
        {
            this.OutlookItemInfo = outlookItemInfo;

            this.DefaultNameBody = defaultNameBody;
            this.Prefix = prefix;
            this.Suffix = suffix;

            this.NameBody = outlookItemInfo.Subject;
            if (String.IsNullOrWhiteSpace(this.NameBody))
            {
                this.NameBody = defaultNameBody;
            }
            // This runs after the fallback, so the counter is read from the name body actually
            // used.
            this.TryParseCounterFromNameBody();
            this.Extension = ".msg";

            this.RootFolderUrl = rootFolderUrl;
            this.LocalPath = localPath;
            this.Parent = parent;

            if (this.Parent != null)
            {
                this.Parent.Children.Add(this);
            }
        }

        #endregion

        /// <summary>
        /// Gets the Outlook item the file is saved from.
        /// </summary>
        public OutlookItemInfo OutlookItemInfo { get; private set; }

        /// <summary>
        /// Gets or sets the path of the file holding the mail's compressed HTML preview (base64 text).
        /// </summary>
        public string PreviewFilePath { get; set; }
    }
}
