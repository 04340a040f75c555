/*
 * Abstract base for custom list fields that implements ISPField with plain settable properties.
 * Its constructor hands the list, this instance and the field XML to SPField.SetProperties. Every
 * value hook returns rawValue unchanged, so a subclass overrides only the hooks it needs, as
 * BravaViewerField and SmartActionProField do with GetDisplayValue.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields
{
  public abstract class CustomFieldBase : ISPField
  {
    /// <summary>
    /// Runs before a subclass constructor body, so assignments made there, such as TypeName, take
    /// effect after SetProperties.
    /// </summary>
    public CustomFieldBase(ISPList spList, XmlNode xmlField)
    {
      SPField.SetProperties(spList, this, xmlField);
    }

    public bool AllowMultipleValues { get; set; }
    public string DisplayName { get; set; }
    public bool Filterable { get; set; }
    public bool Hidden { get; set; }
    public string Id { get; set; }
    public string InternalName { get; set; }
    public bool IsMultiValueField { get; set; }
    public bool ReadOnly { get; set; }
    public bool Required { get; set; }
    public bool ShowInEditForm { get; set; }
    public bool ShowInNewForm { get; set; }
    public bool Sortable { get; set; }
    public string StaticName { get; set; }
    public SPFieldType Type { get; set; }
    public string TypeName { get; set; }

    /// <summary>
    /// Default for all six Get methods: the raw value passes through as is, null included.
    /// </summary>
    public virtual object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
    {
      return rawValue;
    }

    public virtual object GetFilterDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
    {
      return rawValue;
    }

    public virtual object GetFilterValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
    {
      return rawValue;
    }

    public virtual object GetGroupDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
    {
      return rawValue;
    }

    public virtual object GetGroupValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
    {
      return rawValue;
    }

    public virtual object GetValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
    {
      return rawValue;
    }
  }
}
