/*
 * A computed field: it reads its schema through the SPField constructor, then sets the type to
 * Computed; the empty constructor leaves the type alone.
 */
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    /// <summary>
    /// A computed field (LinkTitle, LinkFilename, DocIcon, ...).
    /// </summary>
    public class SPFieldComputed : SPField, ISPFieldComputed
    {
        public SPFieldComputed()
        {
        }

        public SPFieldComputed(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField)
        {
            this.Type = SPFieldType.Computed;
        }
    }
}
