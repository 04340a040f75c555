/*
 * Turns the XML definition of a list field into a custom field object when its Type attribute
 * names a known custom type. CreateField reads Type once, runs two standalone checks for
 * ConnectedField and Brava, and then runs one else-if chain over the other types. Every match
 * assigns to the same result, so a later match overwrites an earlier one. If nothing matches, the
 * result is null. The web service locator passed to the constructor is kept only for the Vizit
 * check.
 */
using System;
using System.Xml;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.InfowiseLookup;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.SmartActionPro;
using DALTETEC.GARSALIX.SharePoint;

using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.Brava;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.Vizit;

using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.Icon;
using DALTETEC.GARSALIX.SharePointExplorer.Extensibility.List.View;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.FileManagerStatus;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.ContactLookup;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.DisplayValueAsIcon;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.DisplayValueAsIcon2013;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields
{
    public class CustomFieldsProvider : ICustomFieldProvider
    {
        /// <summary>
        /// Set once in the constructor and used only when checking for VizitDocIconField.
        /// </summary>
        private IWebServiceLocator webServiceLocator;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomFieldsProvider"/> class.
        /// </summary>
        /// <param name="webServiceLocator">The web service locator.</param>
        public CustomFieldsProvider(DALTETEC.GARSALIX.SharePoint.IWebServiceLocator webServiceLocator)
        {
            this.webServiceLocator = webServiceLocator;
        }

        /// <summary>
        /// True when both names are equal, ignoring case and culture, so "computed" matches
        /// "Computed". A null xmlFieldType would throw.
        /// </summary>
        private bool CompareTypeName(string xmlFieldType, string typeName)
        {
            return (xmlFieldType.Equals(typeName, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Precondition: xmlField must carry a Type attribute, or reading its Value throws a
        /// NullReferenceException.
        /// </summary>
        public ISPField CreateField(ISPList spList, XmlNode xmlField)
        {

            // initialize it
            ISPField result = null;

            // InfowiseLookup.ConnectedField
            // sample:
            // <Field DisplayName="Order" Format="Dropdown" Type="ConnectedField" ... />
            string fieldType = xmlField.Attributes["Type"].Value;
            // The Type name alone is not enough here; CheckIfFieldIsConnectedField must also
            // accept the list and field.
            bool isFormattedAsConnectedField = CompareTypeName(fieldType, "ConnectedField");
            // This if stands alone, so the Brava test and the chain below still run and can
            // replace this result.
            if (isFormattedAsConnectedField && ConnectedField.CheckIfFieldIsConnectedField(spList, xmlField))
            {
                result = new ConnectedField(spList, xmlField);
            }

            // Bravafield
            if (CompareTypeName(fieldType, "Computed") && BravaViewerField.CheckIfFieldIsBravaViewerField(spList, xmlField))
            {
                // Computed fields become BravaViewerField only when CheckIfFieldIsBravaViewerField
                // accepts them. This is also a standalone if.
                result = new BravaViewerField(spList, xmlField);
            }

            #region Infowise Document Management

            // ContactLookup
            if (CompareTypeName(fieldType, CustomFieldTypeNames.ContactLookupField))
            {
                // First branch of the else-if chain; only one branch of this chain can assign.
                result = new ContactLookupField(spList, xmlField);
            }

            // DisplayValueAsIcon
            else if (CompareTypeName(fieldType, CustomFieldTypeNames.DisplayValueAsIconField) || CompareTypeName(fieldType, "DueDateIconDisplay2013"))
            {
                // Two type names share this class: the DisplayValueAsIcon constant and the literal
                // "DueDateIconDisplay2013".
                result = new DisplayValueAsIconField(spList, xmlField);
            }

            //DisplayValueAsIcon2013
            else if(CompareTypeName(fieldType, CustomFieldTypeNames.DisplayValueAsIcon2013Field))
            {
                // The qualified name picks the class from the DisplayValueAsIcon2013 namespace.
                result = new DisplayValueAsIcon2013.DisplayValueAsIcon2013Field(spList, xmlField);
            }

            // FileManagerStatusField
            else if (CompareTypeName(fieldType, CustomFieldTypeNames.FileManagerStatusField))
            {
                result = new FileManagerStatusField(spList, xmlField);
            }

            // Icon
            else if (CompareTypeName(fieldType, CustomFieldTypeNames.IconField))
            {
                result = new IconField(spList, xmlField);
            }

            
            // SmartActionPro
            else if(CompareTypeName(fieldType, CustomFieldTypeNames.SmartActionProField))
            {
                // SmartActionPro and SmartActionProExecute have separate constants and separate
                // classes.
                result = new SmartActionProField(spList, xmlField);
            }

            // SmartActionProExecute
            else if (CompareTypeName(fieldType, CustomFieldTypeNames.SmartActionProExecuteField))
            {
                result = new SmartActionProExecuteField(spList, xmlField);
            }

            #endregion

            // VizitDocIconField
            else if (CompareTypeName(fieldType, "Computed") && VizitDocIconField.CheckIfFieldIsVizitDocIconField(webServiceLocator,spList, xmlField))
            {
                // Last link of the chain, reached when no earlier branch matched. For example, a
                // Computed field accepted by both the Brava and the Vizit checks ends as
                // VizitDocIconField, because this assignment comes after the Brava one.
                result = new VizitDocIconField(spList, xmlField);
            }
            // return it
            return result;
        }
    }
}
