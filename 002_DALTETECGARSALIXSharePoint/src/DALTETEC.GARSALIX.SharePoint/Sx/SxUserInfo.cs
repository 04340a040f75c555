using System;

namespace DALTETEC.GARSALIX.SharePoint.Sx
{
    using DALTETEC.GARSALIX.Infrastructure.Logging;
    using DALTETEC.GARSALIX.SharePoint.Client.Models;
    using DALTETEC.GARSALIX.SharePoint.WebServices;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents an SxUserInfo that contains currrent user's information.
    /// </summary>
    [Serializable()]
    public class SxUserInfo
    {
        /// <summary>
        /// Gets or sets LoginName, a variable which contains...
        /// </summary>
        [XmlAttribute()]
        public string LoginName { get; set; }
    }
}
