/*
 * A managed metadata field: it reuses the lookup parsing of its base, then removes the term id
 * from each value, so only the term labels are shown or grouped on.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    /// <summary>
    /// A managed metadata field: a lookup into the taxonomy hidden list whose values are "ID;#Label|TermGuid".
    /// </summary>
    public class SPFieldTaxonomy : SPFieldLookup
    {
        public SPFieldTaxonomy()
            : base()
        {
        }

        public SPFieldTaxonomy(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField)
        {
            this.Type = SPFieldType.TaxonomyFieldType;
        }

        public override object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            object displayValue = base.GetDisplayValue(spList, spView, spItem, rawValue);

            // The base returns either a List<string> of values or one string; the labels of the
            // list are replaced in place, so the caller gets the same list instance back.
            List<string> labels = displayValue as List<string>;
            if (labels != null)
            {
                for (int i = 0; i < labels.Count; i++)
                {
                    labels[i] = GetTermLabel(labels[i]);
                }

                return labels;
            }

            // A null raw value gives null.
            return displayValue != null ? GetTermLabel(displayValue.ToString()) : null;
        }

        public override object GetGroupDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            object groupValue = base.GetGroupDisplayValue(spList, spView, spItem, rawValue);
            return groupValue != null ? GetTermLabel(groupValue.ToString()) : null;
        }

        /// <summary>
        /// Returns the labels of term values "Label|TermGuid" (term labels hold neither '|' nor ';').
        /// </summary>
        protected static string GetTermLabel(string termValue)
        {
            // Removes each '|' and everything after it up to the next ';': "Paris|g1" gives
            // "Paris", and "1;#Paris|g1;#2;#Rome|g2" gives "1;#Paris;#2;#Rome".
            return Regex.Replace(termValue, @"\|[^;]*", string.Empty);
        }
    }
}
