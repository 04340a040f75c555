/*
 * Base for navigation nodes, holding title, URL, description, child and parent links, badges and a
 * web service contract; each node gets its own client identifier.
 */
using System;

using DALTETEC.GARSALIX.SharePoint.WebServices;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    public abstract class SPNavigationNode : ISPNavigationNode
    {
        #region Constructors and Destructor

        public SPNavigationNode()
        {
            // A fresh Guid per instance keeps nodes apart even when title and URL match; the
            // setter can overwrite it.
            this.ClientId = Guid.NewGuid();
        }

        #endregion

        #region ISPNavigationNode Members

        public Guid ClientId { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string Url { get; set; }

        /// <summary>
        /// Null until a caller assigns a collection.
        /// </summary>
        public ISPNavigationNodeCollection ChildNodes { get; set; }

        public WebServiceContract WebServiceContract { get; set; }

        #endregion

        #region ISPNavigationLinkNode Members

        public ISPNavigationNodeBadgeCollection Badges { get; set; }

        public ISPNavigationNode ParentNode { get; set; }

        #endregion
    }
}
