/*
 * A lookup-based field type plus a static test that recognizes such fields from their schema XML
 * by the BaseRenderingType attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.InfowiseLookup
{
    public class ConnectedField : SPFieldLookup
    {
        public ConnectedField() : base() { }

        public ConnectedField(ISPList spList, XmlNode xmlField) : base(spList,xmlField) { }

        /// <summary>
        /// Returns true only when BaseRenderingType exists and equals "Lookup", ignoring case. A
        /// missing attribute returns false.
        /// </summary>
        public static bool CheckIfFieldIsConnectedField(ISPList spList, XmlNode xmlField)
        {
            if (xmlField.Attributes["BaseRenderingType"] != null)
            {
                if (xmlField.Attributes["BaseRenderingType"].Value != null)
                {
                    if (xmlField.Attributes["BaseRenderingType"].Value.Equals("Lookup", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
