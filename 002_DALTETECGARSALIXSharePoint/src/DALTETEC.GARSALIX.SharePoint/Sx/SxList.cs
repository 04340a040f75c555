using System;

namespace DALTETEC.GARSALIX.SharePoint.Sx
{
    /// <summary>
    /// Plain data holder with no constructor logic. Until assigned, reference properties are null,
    /// flags are false and BaseType is 0. In particular, Fields, Views, DefaultView and
    /// RegionalSettings are not created here, so callers must assign them or check for null before
    /// use. BaseType holds the raw integer value, and ServerVersion is a System.Version.
    /// </summary>
    public class SxList
    {
        /// <summary>
        /// Gets or sets the type of the base.
        /// </summary>
        /// <value>The type of the base.</value>
        public int BaseType { get; set; }

        /// <summary>
        /// Gets or sets the server version.
        /// </summary>
        /// <value>The server version.</value>
        public Version ServerVersion { get; set; }

        /// <summary>
        /// Determines whether this instance is force check out.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this instance is force check out; otherwise, <c>false</c>.
        /// </returns>
        public bool ForceCheckout { get; set; }

        /// <summary>
        /// Determines whether attachments enabled.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if attachments enabled; otherwise, <c>false</c>.
        /// </returns>
        public bool EnableAttachments { get; set; }
        /// <summary>
        /// Determines whether folder creation is enabled in this list.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if folder creation is enabled; otherwise, <c>false</c>.
        /// </returns>
        public bool EnableFolderCreation { get; set; }
        /// <summary>
        /// Determines whether this instance is enable minor versions.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this instance is enable minor versions; otherwise, <c>false</c>.
        /// </returns>
        public bool EnableMinorVersions { get; set; }
        /// <summary>
        /// Gets or sets the default view URL.
        /// </summary>
        /// <value>The default view URL.</value>
        public string DefaultViewUrl { get; set; }
        /// <summary>
        /// Gets or sets the doc template URL.
        /// </summary>
        /// <value>The doc template URL.</value>
        public string DocTemplateUrl { get; set; }
        /// <summary>
        /// Gets or sets the web full URL.
        /// </summary>
        /// <value>The web full URL.</value>
        public string WebFullUrl { get; set; }
        /// <summary>
        /// Gets or sets the image URL.
        /// </summary>
        /// <value>The image URL.</value>
        public string ImageUrl { get; set; }

        /// <summary>
        /// Gets or sets the regional settings.
        /// </summary>
        /// <value>The regional settings.</value>
        public SxRegionalSettings RegionalSettings { get; set; }
        /// <summary>
        /// Gets or sets the fields.
        /// </summary>
        /// <value>The fields.</value>
        public SxFieldCollection Fields { get; set; }
        /// <summary>
        /// Gets or sets the default view.
        /// </summary>
        /// <value>The default view.</value>
        public SxView DefaultView { get; set; }
        /// <summary>
        /// Gets or sets the views.
        /// </summary>
        /// <value>The views.</value>
        public SxViewCollection Views { get; set; }
    }
}
