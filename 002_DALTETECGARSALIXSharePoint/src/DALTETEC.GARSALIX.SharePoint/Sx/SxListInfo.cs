/*
 * Serializable description of a list: its identity, names, base type and template, visibility and
 * system flags, and current and root folder URLs. Every property is written as an XML attribute
 * rather than as a child element.
 */
using System;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using System.Xml.Serialization;

namespace DALTETEC.GARSALIX.SharePoint.Sx
{
    public class SxListInfo
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances when reading
        /// XML back.
        /// </summary>
        public SxListInfo() { }

        [XmlAttribute]
        public Guid Id { get; set; }

        [XmlAttribute]
        public string InternalName { get; set; }

        [XmlAttribute]
        public string DisplayName { get; set; }

        [XmlAttribute]
        public string BaseType { get; set; }

        [XmlAttribute]
        public string BaseTemplate { get; set; }

        [XmlAttribute]
        public bool Hidden { get; set; }

        [XmlAttribute]
        public bool IsSystemList { get; set; }

        [XmlAttribute]
        public bool IsMailLibrary { get; set; }

        [XmlAttribute]
        public string CurrentFolderUrl { get; set; }

        [XmlAttribute]
        public string RootFolderUrl { get; set; }
    }
}
