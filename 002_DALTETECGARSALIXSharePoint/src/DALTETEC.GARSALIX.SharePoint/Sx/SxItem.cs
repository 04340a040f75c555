/*
 * Holds one item's values in a string-keyed dictionary. The parameterless constructor leaves
 * FieldValues null; the other stores the given dictionary reference.
 */
namespace DALTETEC.GARSALIX.SharePoint.Sx
{
    using System.Collections.Generic;

    public class SxItem
    {
        #region Constructors

        public SxItem() { }

        public SxItem(Dictionary<string, object> fieldValues)
        {
            FieldValues = fieldValues;
        }

        #endregion

        #region Public Properties

        public Dictionary<string, object> FieldValues { get; set; }

        #endregion
    }
}
