/*
 * Custom field that sets its own type name and shows the same fixed text in every cell. It ignores
 * the raw value, including null, and ignores the list, view and item.
 */
using System.Collections.Generic;
using System.Xml;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.SmartActionPro
{
  public class SmartActionProField : CustomFieldBase
  {
    public SmartActionProField(ISPList spList, XmlNode xmlField)
      : base(spList, xmlField)
    {
      TypeName = CustomFieldTypeNames.SmartActionProField;
    }

    public override object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
    {
      return "SmartActionPro";
    }
  }
}
