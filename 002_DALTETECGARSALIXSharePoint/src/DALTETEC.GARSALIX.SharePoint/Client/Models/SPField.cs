/*
 * Turns a SharePoint field definition XML node into a field object and supplies the default value
 * hooks that field subclasses override. CreateFieldFromXml first asks an optional provider for a
 * field, then maps the node's Type attribute onto a subclass, falling back to a plain SPField. The
 * XML-taking SPField constructor, which SPFieldMultiChoice calls as its base, runs SetProperties
 * to copy the node's attributes onto the field and to infer Filterable when the node has no such
 * attribute. The virtual Get...Value methods return the raw value unchanged, except that the
 * filter variants turn null into an empty string.
 */
using System;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    public class SPField : ISPField
    {
        /// <summary>
        /// Reads no XML, so every property keeps its type default: null strings and false flags.
        /// </summary>
        public SPField()
        {
        }

        /// <summary>
        /// Type is not assigned here, so a plain SPField keeps the enum default; subclasses such as
        /// SPFieldMultiChoice set Type in their own body after this runs.
        /// </summary>
        public SPField(ISPList spList, XmlNode xmlField)
        {
            SetProperties(spList, this, xmlField);
        }

        /// <summary>
        /// Builds one field from one definition node. The result is non-null whenever the node has
        /// a Type attribute, because the switch default always creates at least a plain SPField.
        /// </summary>
        public static ISPField CreateFieldFromXml(ISPList spList, ISPFieldProvider spFieldProvider, XmlNode xmlField)
        {
            ISPField spField = null;
            // The node must carry a Type attribute; without it the indexer returns null and
            // reading Value throws NullReferenceException.
            string xmlFieldType = xmlField.Attributes["Type"].Value;
            // A provider gets the first chance, and any non-null field it returns is used as is,
            // skipping the built-in mapping below.
            if (spFieldProvider != null)
            {
                //try get extended field
                spField = spFieldProvider.CreateField(spList, xmlField);
            }

            //extended field was not request, may try create similar SP field
            if (spField == null)
            {
                // If TryParse fails, its out parameter holds default(SPFieldType) rather than this
                // Invalid value.
                SPFieldType spFieldType = SPFieldType.Invalid;

                // Multi-value user and lookup types are not present in the enum.
                if (!Enum.TryParse<SPFieldType>(xmlFieldType, out spFieldType))
                {
                    // "UserMulti" and "LookupMulti" reuse the single-value user and lookup
                    // classes; whether several values are allowed comes from the Mult attribute
                    // that SetProperties reads.
                    if (xmlFieldType.Equals("UserMulti", StringComparison.InvariantCultureIgnoreCase))
                    {
                        spFieldType = SPFieldType.User;
                    }
                    else if (xmlFieldType.Equals("LookupMulti", StringComparison.InvariantCultureIgnoreCase))
                    {
                        spFieldType = SPFieldType.Lookup;
                    }
                }

                // Example: Type="Note" parses to SPFieldType.Note and yields SPFieldMultiLineText;
                // Type="LookupMulti" was mapped to Lookup above and yields SPFieldLookup.
                switch (spFieldType)
                {
                    case SPFieldType.Text:
                        spField = new SPFieldText(spList, xmlField);
                        break;
                    case SPFieldType.Note:
                        spField = new SPFieldMultiLineText(spList, xmlField);
                        break;
                    case SPFieldType.DateTime:
                        spField = new SPFieldDateTime(spList, xmlField);
                        break;
                    case SPFieldType.Choice:
                        spField = new SPFieldChoice(spList, xmlField);
                        break;
                    case SPFieldType.Lookup:
                        spField = new SPFieldLookup(spList, xmlField);
                        break;
                    case SPFieldType.Boolean:
                        spField = new SPFieldBoolean(spList, xmlField);
                        break;
                    case SPFieldType.Number:
                        spField = new SPFieldNumber(spList, xmlField);
                        break;
                    case SPFieldType.Currency:
                        spField = new SPFieldCurrency(spList, xmlField);
                        break;
                    case SPFieldType.URL:
                        spField = new SPFieldUrl(spList, xmlField);
                        break;
                    case SPFieldType.Computed:
                        spField = new SPFieldComputed(spList, xmlField);
                        break;
                    case SPFieldType.MultiChoice:
                        spField = new SPFieldMultiChoice(spList, xmlField);
                        break;
                    case SPFieldType.GridChoice:
                        spField = new SPFieldRatingScale(spList, xmlField);
                        break;
                    case SPFieldType.Calculated:
                        spField = new SPFieldCalculated(spList, xmlField);
                        break;
                    case SPFieldType.File:
                        spField = new SPFieldFile(spList, xmlField);
                        break;
                    case SPFieldType.Attachments:
                        spField = new SPFieldAttachments(spList, xmlField);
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
                    case SPFieldType.ModStat:
                        spField = new SPFieldModStat(spList, xmlField);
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
                    case SPFieldType.TaxonomyFieldType:
                        spField = new SPFieldTaxonomy(spList, xmlField);
                        break;
                    case SPFieldType.TaxonomyFieldTypeMulti:
                        spField = new SPFieldTaxonomyMulti(spList, xmlField);
                        break;

                    // Any type without a case here, including one the enum does not know, gets a
                    // plain SPField with the generic value hooks.
                    default:
                        spField = new SPField(spList, xmlField);
                        break;
                }
            }
            return spField;
        }

        /// <summary>
        /// Writes onto the field it is given rather than creating one, so any ISPField
        /// implementation can reuse the same attribute mapping.
        /// </summary>
        public static void SetProperties(ISPList spList, ISPField spField, XmlNode xmlField)
        {
            XmlAttributeCollection attributes = xmlField.Attributes;

            // ID, DisplayName and Name must be present; a missing one throws
            // NullReferenceException before any other property is set.
            spField.Id = attributes["ID"].Value;
            spField.DisplayName = attributes["DisplayName"].Value;
            spField.InternalName = attributes["Name"].Value;

            // Optional attributes are only applied when present, so an absent one leaves whatever
            // value the field already had.
            if (attributes["StaticName"] != null && attributes["StaticName"].Value != null)
                spField.StaticName = attributes["StaticName"].Value;
            // Boolean.Parse ignores case, so "TRUE" and "true" both parse, but any text other than
            // true or false throws FormatException.
            if (attributes["Required"] != null && attributes["Required"].Value != null)
                spField.Required = Boolean.Parse(attributes["Required"].Value);
            if (attributes["Hidden"] != null && attributes["Hidden"].Value != null)
                spField.Hidden = Boolean.Parse(attributes["Hidden"].Value);
            if (attributes["ReadOnly"] != null && attributes["ReadOnly"].Value != null)
                spField.ReadOnly = Boolean.Parse(attributes["ReadOnly"].Value);
            // Mult has to be read before the Filterable block below, which tests
            // AllowMultipleValues.
            if (attributes["Mult"] != null && attributes["Mult"].Value != null)
                spField.AllowMultipleValues = Boolean.Parse(attributes["Mult"].Value);

            // ShowInNewForm and ShowInEditForm are true when the attribute is absent.
            bool showInNewForm = true;
            if (attributes["ShowInNewForm"] != null && attributes["ShowInNewForm"].Value != null)
                Boolean.TryParse(attributes["ShowInNewForm"].Value, out showInNewForm);
            spField.ShowInNewForm = showInNewForm;

            bool showInEditForm = true;
            if (attributes["ShowInEditForm"] != null && attributes["ShowInEditForm"].Value != null)
                Boolean.TryParse(attributes["ShowInEditForm"].Value, out showInEditForm);
            spField.ShowInEditForm = showInEditForm;

            // Sortable starts true and only a Sortable attribute can change it.
            spField.Sortable = true;
            if (attributes["Sortable"] != null && attributes["Sortable"].Value != null)
                spField.Sortable = Boolean.Parse(attributes["Sortable"].Value);

            // An explicit Filterable attribute wins; the type-based rules below run only when it
            // is absent.
            bool filterable = true;
            if (attributes["Filterable"] != null && attributes["Filterable"].Value != null)
            {
                filterable = Boolean.Parse(attributes["Filterable"].Value);
            }
            else
            {
                XmlAttribute attributeType = xmlField.Attributes["Type"];
                if (attributeType != null)
                {
                    SPFieldType spFieldType = SPFieldType.Invalid;
                    Enum.TryParse<SPFieldType>(attributeType.Value, out spFieldType);
                    // Applies the same UserMulti and LookupMulti mapping as CreateFieldFromXml, so
                    // both places classify a field alike.
                    if (attributeType.Value.Equals("UserMulti", StringComparison.InvariantCultureIgnoreCase))
                    {
                        spFieldType = SPFieldType.User;
                    }
                    else if (attributeType.Value.Equals("LookupMulti", StringComparison.InvariantCultureIgnoreCase))
                    {
                        spFieldType = SPFieldType.Lookup;
                    }

                    // Example: a node with Type="URL" and no Filterable attribute ends up with
                    // Filterable false, whatever Mult says.
                    if (spFieldType == SPFieldType.URL
                        || spFieldType == SPFieldType.Note)
                    {
                        filterable = false;
                    }
                    else if (spField.AllowMultipleValues)
                    {
                        // Reached only for multi-value fields: with Mult="TRUE", Custom, Invalid
                        // and Computed types become non-filterable, while a "UserMulti" field,
                        // mapped to User, stays filterable.
                        if (spFieldType == SPFieldType.Custom)
                        {
                            filterable = false;
                        }
                        else if (spFieldType == SPFieldType.Invalid)
                        {
                            filterable = false;
                        }
                        else if (spFieldType == SPFieldType.Computed)
                        {
                            filterable = false;
                        }
                    }
                }
            }

            spField.Filterable = filterable;
        }

        public string Id { get; set; }
        /// <summary>
        /// SetProperties never writes Type, TypeName or IsMultiValueField; they stay at their
        /// defaults unless a subclass or caller sets them.
        /// </summary>
        public SPFieldType Type { get; set; }
        public string TypeName { get; set; }
        public string DisplayName { get; set; }
        public string InternalName { get; set; }
        public string StaticName { get; set; }
        public bool Required { get; set; }
        public bool Hidden { get; set; }
        public bool ReadOnly { get; set; }
        public bool AllowMultipleValues { get; set; }
        public bool ShowInNewForm { get; set; }
        public bool ShowInEditForm { get; set; }
        public bool Sortable { get; set; }
        public bool Filterable { get; set; }
        public bool IsMultiValueField { get; set; }


        /// <summary>
        /// The base implementations of GetValue, GetDisplayValue, GetGroupValue and
        /// GetGroupDisplayValue all pass the raw value through unchanged.
        /// </summary>
        public virtual object GetValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            return rawValue;
        }

        public virtual object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            return rawValue;
        }

        public virtual object GetGroupValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            return rawValue;
        }

        public virtual object GetGroupDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            return rawValue;
        }

        /// <summary>
        /// Null becomes an empty string, so filter values are never null.
        /// </summary>
        public virtual object GetFilterValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            if (rawValue != null)
            {
                return rawValue;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Calls the virtual GetDisplayValue, so a subclass override of display formatting also
        /// shapes filter display text; null still gives an empty string.
        /// </summary>
        public virtual object GetFilterDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            if (rawValue != null)
            {
                return this.GetDisplayValue(spList, spView, spItem, rawValue);
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
