using System;
using System.Xml.Serialization;
using System.Web;
using DALTETEC.GARSALIX.SharePoint.WebServices;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    /// <summary>
    /// Represents a navigation item
    /// </summary>
    [Serializable]
    public class SPNavigationElement : ISPNavigationElement
    {
        private string url;
        private string rootFolderUrl;
        /// <summary>
        /// Initializes a new instance of the <see cref="SPNavigationElement"/> class.
        /// </summary>
        public SPNavigationElement()
        {
            // Every new element gets a fresh Id, and Clone does not copy it, so a clone never
            // shares its source's Id.
            this.Id = Guid.NewGuid();
        }

        #region ISPNavigationElement Members

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>The URL.</value>
        public string Url
        {
            get
            {
                return url;
            }
            set
            {
				url = value;
            }
        }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public DALTETEC.GARSALIX.SharePoint.Client.Models.SPNavigationElementType Type { get; set; }

        /// <summary>
        /// Gets or sets the web service contract.
        /// </summary>
        /// <value>The web service contract.</value>
        public WebServiceContract WebServiceContract
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the children.
        /// </summary>
        /// <value>The children.</value>
        public SPNavigationElementCollection Children { get; set; }
        #endregion

        /// <summary>
        /// Gets or sets the name of the document.
        /// </summary>
        /// <value>The name of the document.</value>
        public string InternalName { get; set; }

        /// <summary>
        /// Gets or sets the type of the document.
        /// </summary>
        /// <value>The type of the document.</value>
        public string BaseTemplate { get; set; }

        /// <summary>
        /// Gets or sets the type of the doc.
        /// </summary>
        /// <value>The type of the doc.</value>
        public string BaseType { get; set; }

        /// <summary>
        /// Gets or sets the doc URL.
        /// </summary>
        /// <value>The doc URL.</value>
        public string RootFolderUrl
        {
            get
            {
                return rootFolderUrl;
            }
            set
            {
				rootFolderUrl = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the list.
        /// </summary>
        /// <value>The name of the list.</value>
        public string ListName { get; set; }

        /// <summary>
        /// Gets or sets the name of the view.
        /// </summary>
        /// <value>The name of the view.</value>
        public string ViewName { get; set; }

        /// <summary>
        /// Gets or sets the name of the web.
        /// </summary>
        /// <value>The name of the web.</value>
        public string WebName { get; set; }

        /// <summary>
        /// Known ClientType values. ClientType is a free string, so values outside this set can
        /// still appear.
        /// </summary>
        public static class ClientTypes
        {
            public static string Followed = "FollowedSitesAndGroups";
            public static string FollowedSites = "FollowedSites";
            public static string FollowedGroups = "FollowedGroups";
            public static string NavigationGroup = "NavigationGroup";
            public static string MailLibrary = "MailLibrary";
            public static string RecentDocuments = "RecentDocuments";
        }

        /// <summary>
        /// Gets or sets the type of the client.
        /// </summary>
        /// <value>The type of the client.</value>
        public string ClientType { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the is expanded.
        /// </summary>
        /// <value>The is expanded.</value>
        public string IsExpanded { get; set; }

        #region ISPNavigationElement Members

        /// <summary>
        /// Shallow copy: Children and WebServiceContract are shared references, so changes made
        /// through the clone's collection also show in the original. Id is not copied, so the clone
        /// keeps the new Id from the constructor.
        /// </summary>
        public ISPNavigationElement Clone()
        {
            return new SPNavigationElement
            {
                BaseTemplate = this.BaseTemplate,
                BaseType = this.BaseType,
                Children = this.Children,
                DisplayName = this.DisplayName,
                Type = this.Type,
                InternalName = this.InternalName,
                RootFolderUrl = this.RootFolderUrl,
                Url = this.Url,
                ListName = this.ListName,
                ViewName = this.ViewName,
                WebName = this.WebName,
                WebServiceContract = this.WebServiceContract,
                ClientType = this.ClientType,
                Description = this.Description,
                IsExpanded = this.IsExpanded
            };
        }

        #endregion
    }
}
