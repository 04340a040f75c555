/*
 * Holds one navigation entry that XmlSerializer can read and write, with a set of factories that
 * fill it for a web, a plain link or a list. Every property except Children is written as an XML
 * attribute. Children, which has no attribute marker, is written as a child element. Each factory
 * sets Type to a name from SxNavigationNodeTypeNames and leaves Icon and Children null. Callers
 * fill those afterwards if they need them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace DALTETEC.GARSALIX.SharePoint.Sx {
    public class SxNavigationNode {

        public SxNavigationNode() {
        }

        #region SxNavigationNode Members

        [XmlAttribute]
        public string Type { get; set; }

        [XmlAttribute]
        public string ClientType { get; set; }

        [XmlAttribute]
        public string Title { get; set; }

        [XmlAttribute]
        public string Icon { get; set; }

        [XmlAttribute]
        public string Url { get; set; }

        /// <summary>
        /// Has no XmlAttribute marker, so the serializer writes it as a nested element; a null
        /// value is left out of the XML.
        /// </summary>
        public SxNavigationNodeCollection Children { get; set; }

        [XmlAttribute]
        public string ServerRelativeUrl { get; set; }

        [XmlAttribute]
        public string WebUrl { get; set; }

        /// <summary>
        /// Throws ArgumentNullException for a null, empty or whitespace-only webUrl. A web node
        /// uses the same address for Url and WebUrl.
        /// </summary>
        public static SxNavigationNode CreateWebNode(string title, string webUrl, string serverRelativeUrl) {

            if (string.IsNullOrWhiteSpace(webUrl)) {
                throw new ArgumentNullException("webUrl");
            }

            return new SxNavigationNode() {
                Type = SxNavigationNodeTypeNames.Web,
                Title = title,
                Icon = null,
                Url = webUrl,
                Children = null,
                WebUrl = webUrl,
                ServerRelativeUrl = serverRelativeUrl
            };
        }

        /// <summary>
        /// Does no validation. ServerRelativeUrl stays null, and WebUrl records the web the link
        /// belongs to, which can differ from linkUrl.
        /// </summary>
        public static SxNavigationNode CreateLinkNode(string title, string linkUrl, string webUrl) {
            return new SxNavigationNode() {
                Type = SxNavigationNodeTypeNames.Link,
                Title = title,
                Icon = null,
                Url = linkUrl,
                Children = null,
                WebUrl = webUrl,
                ServerRelativeUrl = null
            };
        }

        /// <summary>
        /// Url is rootFolderUrl resolved against webUrl with standard Uri rules. A rootFolderUrl
        /// starting with '/' replaces the whole path of webUrl. One without it replaces only the
        /// part after webUrl's last '/'. A relative or malformed webUrl makes the Uri constructor
        /// throw.
        /// </summary>
        public static SxNavigationNode CreateListNode(string title, string webUrl, string rootFolderUrl, string viewUrl) {
            string listUrl =
                new Uri(
                    new Uri(webUrl),
                    rootFolderUrl).AbsoluteUri;

            return new SxNavigationNode() {
                Type = SxNavigationNodeTypeNames.List,
                Title = title,
                Icon = null,
                Url = listUrl,
                Children = null,
                WebUrl = webUrl,
                ServerRelativeUrl = rootFolderUrl
            };
        }

        #endregion

        #region Public Methods

        public virtual XmlNode ToXmlNode(XmlDocument xmlDocument, XmlNode xmlParentElement) {
            return null;
        }

        #endregion

    }

}
