using System;
using System.Xml.Serialization;

namespace DALTETEC.GARSALIX.SharePoint.Sx
{
    /// <summary>
    /// Serialized with XmlSerializer: each stored value is an XML attribute. The Is* flags are
    /// derived from WebTemplate and marked XmlIgnore, so only WebTemplate carries them.
    /// </summary>
    public class SxWebInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SxWebInfo"/> class.
        /// </summary>
        public SxWebInfo()
        {
        }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        [XmlAttribute]
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        [XmlAttribute]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>The URL.</value>
        [XmlAttribute]
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets server relative URL.
        /// </summary>
        /// <value>The URL.</value>
        [XmlAttribute]
        public string ServerRelativeUrl { get; set; }

        /// <summary>
        /// Gets or sets the web template.
        /// </summary>
        /// <value>The web template.</value>
        [XmlAttribute]
        public string WebTemplate { get; set; }

        [XmlIgnore]
        /// <summary>
        /// Gets the status indicating whether this instance is personal site.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is personal site; otherwise, <c>false</c>.
        /// </value>
        public bool IsPersonalSite
        {
            get
            {
                // The && binds tighter than ||, so this reads as (non-blank and SPSPERS) or
                // (non-blank and SPSMSITEHOST). Matching ignores case, and a null or blank
                // template always gives false.
                if (!string.IsNullOrWhiteSpace(WebTemplate) &&
                    WebTemplate.Equals("SPSPERS", StringComparison.InvariantCultureIgnoreCase) ||
                    !string.IsNullOrWhiteSpace(WebTemplate) &&
                    WebTemplate.Equals("SPSMSITEHOST", StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }

                return false;
            }
        }

        
        [XmlIgnore]
        /// <summary>
        /// Gets a value indicating whether this instance is group.
        /// </summary>
        /// <value><c>true</c> if this instance is group; otherwise, <c>false</c>.</value>
        public bool IsGroup
        {
            get
            {
                // This is an exact match ignoring case, so a template value with any added suffix
                // does not count as a group.
                if (!string.IsNullOrWhiteSpace(WebTemplate) &&
                    WebTemplate.Equals("GROUP", StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }

                return false;
            }
        }

        [XmlIgnore]
        /// <summary>
        /// Gets a value indicating whether this instance is blank internet site.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is blank internet site; otherwise, <c>false</c>.
        /// </value>
        public bool IsBlankInternetSite
        {
            get
            {
                // This is an exact match ignoring case; a null or blank template gives false.
                if (!string.IsNullOrWhiteSpace(WebTemplate) &&
                    WebTemplate.Equals("BLANKINTERNET", StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }

                return false;
            }
        }
    }
}
