/*
 * Turns one field definition node from a list's XML into a strongly typed field object for that
 * list. CreateField reads the node's Type attribute and parses it into SPFieldType, mapping the
 * multi-value user and lookup names onto their single-value members. A switch then picks the class
 * to construct, and each class is built from the same list and node. Computed fields are narrowed
 * further by a chain of static checks, and any type without its own case gets the base SPField.
 * Every exception thrown along the way is swallowed, so callers get null instead of an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Fields
{
    /// <summary>
    ///  The class that creates field from a view
    /// </summary>
    internal sealed class FieldProvider : ISPFieldProvider
    {
        /// <summary>
        /// Create field
        /// </summary>
        /// <param name="spList">The list</param>
        /// <param name="xmlField">The XML field</param>
        /// <returns>Interface instance (ISPField)</returns>
        public ISPField CreateField(ISPList spList, XmlNode xmlField)
        {
            // Stays null only if something below throws, since every switch branch assigns a
            // field.
            ISPField spField = null;

            try
            {
                // A node without a Type attribute makes this line throw, and the empty catch turns
                // that into a null result.
                string type = xmlField.Attributes["Type"].Value;
                SPFieldType fieldType = SPFieldType.Invalid;
                // The generic TryParse overload used here is case-sensitive, so the name must
                // match an enum member exactly. A name that fails gets one more chance below,
                // where UserMulti and LookupMulti are compared ignoring case.
                if (!Enum.TryParse<SPFieldType>(type, out fieldType))
                {
                    // Unfortunately these two types are dynamic types, so they
                    // do not correspond to an enum value.
                    if (type.Equals("UserMulti", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A UserMulti column is therefore built as SPFieldUser, the same class as
                        // a single-user column.
                        fieldType = SPFieldType.User;
                    }
                    if (type.Equals("LookupMulti", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Likewise, LookupMulti ends up as a LookupField through the Lookup case.
                        fieldType = SPFieldType.Lookup;
                    }
                }
                
                // Create strongly typed fields
                switch (fieldType)
                {
                    case SPFieldType.Text:
                        spField = new SPFieldText(spList, xmlField);
                        break;

                    case SPFieldType.Note:
                        spField = new NoteField(spList, xmlField);
                        break;

                    case SPFieldType.DateTime:
                        spField = new SPFieldDateTime(spList, xmlField);
                        break;

                    case SPFieldType.Choice:
                        spField = new SPFieldChoice(spList, xmlField);
                        break;

                    case SPFieldType.Lookup:
                        spField = new LookupField(spList, xmlField);
                        break;

                    case SPFieldType.Boolean:
                        spField = new SPFieldBoolean(spList, xmlField);
                        break;

                    case SPFieldType.Number:
                        spField = new NumberField(spList, xmlField);
                        break;

                    case SPFieldType.Currency:
                        spField = new CurrencyField(spList, xmlField);
                        break;

                    case SPFieldType.URL:
                        spField = new UrlField(spList, xmlField);
                        break;

                    // Computed columns are told apart by their content. The checks run in this
                    // order and the first that accepts the node decides, so a node passing both
                    // the DocIcon and the Url check becomes a DocIconField.
                    case SPFieldType.Computed:
                        if (DocIconField.CheckIfFieldIsDocIconField(spList, xmlField))
                        {
                            spField = new DocIconField(spList, xmlField);
                        }
                        else if (UrlField.CheckIfFieldIsUrlField(spList, xmlField))
                        {
                            // A UrlField can thus come either from a declared URL type or from a
                            // Computed node that passes the Url check.
                            spField = new UrlField(spList, xmlField);
                        }
                        else if (LinkFilenameField.CheckIfFieldIsLinkFilenameField(spList, xmlField))
                        {
                            spField = new LinkFilenameField(spList, xmlField);
                        }
                        else if (LinkTitleField.CheckIfFieldIsLinkTitleField(spList, xmlField))
                        {
                            spField = new LinkTitleField(spList, xmlField);
                        }
                        else
                        {
                            // A Computed node that matches none of the specialised checks keeps
                            // the generic computed class.
                            spField = new SPFieldComputed(spList, xmlField);
                        }
                        break;

                    case SPFieldType.MultiChoice:
                        spField = new SPFieldMultiChoice(spList, xmlField);
                        break;

                    case SPFieldType.ModStat:
                        spField = new ModerationStatusField(spList, xmlField);
                        break;

                    case SPFieldType.Rating:
                        spField = new SPFieldRatingScale(spList, xmlField);
                        break;

                    case SPFieldType.Calculated:
                        spField = new SPFieldCalculated(spList, xmlField);
                        break;

                    case SPFieldType.File:
                        spField = new SPFieldFile(spList, xmlField);
                        break;

                    case SPFieldType.Attachments:
                        spField = new AttachmentsField(spList, xmlField);
                        break;

                    case SPFieldType.User:
                        spField = new SPFieldUser(spList, xmlField);
                        break;

                    case SPFieldType.Recurrence:
                        spField = new SPFieldRecurance(spList, xmlField);
                        break;

                    case SPFieldType.CrossProjectLink:
                        spField = new SPFieldCrossProjectLink(spList, xmlField);
                        break;

                    case SPFieldType.PageSeparator:
                        spField = new SPFieldPageSeparator(spList, xmlField);
                        break;

                    case SPFieldType.WorkflowStatus:
                        spField = new SPFieldWorkflowStatus(spList, xmlField);
                        break;

                    case SPFieldType.AllDayEvent:
                        spField = new SPFieldAllDayEvent(spList, xmlField);
                        break;

                    // Unlike user and lookup, taxonomy keeps separate single-value and multi-value
                    // classes, chosen by distinct enum members.
                    case SPFieldType.TaxonomyFieldType:
                        spField = new SPFieldTaxonomy(spList, xmlField);
                        break;

                    case SPFieldType.TaxonomyFieldTypeMulti:
                        spField = new SPFieldTaxonomyMulti(spList, xmlField);
                        break;                        

                    // Invalid and every type without its own case fall back to the base SPField,
                    // so an unrecognised type still yields a field.
                    case SPFieldType.Invalid:
                    default:
                        spField = new SPField(spList, xmlField);
                        break;
                }
            }
            catch (Exception)
            {
            }

            // Null here means the node could not be turned into a field, so callers need to check
            // for it.
            return spField;
        }

        /// <summary>
        /// Compare two strings, if the type has xmlFieldType name
        /// </summary>
        /// <param name="xmlFieldType">The name of XML field type</param>
        /// <param name="typeName">The name of the type</param>
        /// <returns>True if the xmlFieldType and typeName are equal</returns>
        private bool CompareTypeName(string xmlFieldType, string typeName)
        {
            return xmlFieldType.Equals(typeName, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
