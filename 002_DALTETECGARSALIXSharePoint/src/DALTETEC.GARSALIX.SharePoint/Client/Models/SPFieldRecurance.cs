/*
 * Recurrence field: the XML constructor passes list and field XML to SPField, then sets Type to
 * Recurrence.
 */
using System;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    public class SPFieldRecurance : SPField, ISPFieldRecurrence
	{
		public SPFieldRecurance()
		{
		}

		public SPFieldRecurance(ISPList spList, System.Xml.XmlNode xmlField)
			: base(spList, xmlField)
		{
			this.Type = SPFieldType.Recurrence;
		}
    }
}
