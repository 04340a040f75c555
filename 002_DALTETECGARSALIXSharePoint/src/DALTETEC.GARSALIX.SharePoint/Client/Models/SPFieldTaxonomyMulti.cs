/*
 * A managed metadata field that allows many terms; its display and group values come from
 * SPFieldTaxonomy unchanged.
 */
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    /// <summary>
    /// A managed metadata field that allows multiple terms.
    /// </summary>
    public class SPFieldTaxonomyMulti : SPFieldTaxonomy
    {
        public SPFieldTaxonomyMulti()
            : base()
        {
        }

        public SPFieldTaxonomyMulti(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField)
        {
            this.Type = SPFieldType.TaxonomyFieldTypeMulti;
            // This runs after the SPFieldLookup constructor has already checked
            // AllowMultipleValues, so Sortable must be cleared again here.
            this.AllowMultipleValues = true;
            this.Sortable = false;
        }
    }
}
