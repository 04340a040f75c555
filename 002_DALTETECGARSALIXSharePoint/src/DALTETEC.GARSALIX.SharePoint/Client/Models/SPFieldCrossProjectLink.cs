/*
 * Cross-project link field: the XML constructor passes the list and field XML to SPField, then
 * sets Type to CrossProjectLink.
 */
using System;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    public class SPFieldCrossProjectLink : SPField, ISPFieldCrossProjectLink
	{
		public SPFieldCrossProjectLink()
		{
		}

		public SPFieldCrossProjectLink(ISPList spList, System.Xml.XmlNode xmlField)
			: base(spList, xmlField)
		{
			this.Type = SPFieldType.CrossProjectLink;
		}
    }
}
