using System;
using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Models
{
    /// <summary>
    /// Represents an upload issue.
    /// </summary>
    public class UploadIssue : IUploadIssue
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UploadIssue" /> class.
        /// </summary>
        public UploadIssue()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UploadIssue" /> class.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="type">The type.</param>
        public UploadIssue(IUploadItem item, UploadIssueType type)
        {
            Item = item;
            if (Item != null)
            {
                Title = Item.Name;
                IsFolderIssue = Item.IsFolder;
            }
            Type = type;
        }

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <value>The item.</value>
        public IUploadItem Item
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        public UploadIssueType Type
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the isfolderissue.
        /// </summary>
        /// <value>The isfolderissue.</value>
        public bool IsFolderIssue
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the isfixed.
        /// </summary>
        /// <value>The isfixed.</value>
        public bool IsFixed
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the iscritical.
        /// </summary>
        /// <value>The iscritical.</value>
        public bool IsCritical
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the action.
        /// </summary>
        /// <value>The action.</value>
        public UploadIssueAction Action
        {
            get;
            set;
        }
    }
}
