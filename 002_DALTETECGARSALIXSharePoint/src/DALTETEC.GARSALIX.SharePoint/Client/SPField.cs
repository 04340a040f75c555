using System;
using DALTETEC.GARSALIX.SharePoint.Client.Models;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a field in the list or document library.
    /// </summary>
    public interface ISPField
    {
        /// <summary>
        /// Gets the Guid that uniquely identifies a field.
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// Gets the field type.
        /// </summary>
        SPFieldType Type { get; set; }

        /// <summary>
        /// Gets the field type.
        /// </summary>
        string TypeName { get; set; }

        /// <summary>
        /// Gets the user-friendly name of the field.
        /// </summary>
        string DisplayName { get; set; }

        /// <summary>
        /// Gets the internal name of the field.
        /// </summary>
        string InternalName { get; set; }

        /// <summary>
        /// Gets the static name of the field.
        /// </summary>
        string StaticName { get; set; }

        /// <summary>
        /// Gets a value that specifies whether the field is a required field.
        /// </summary>
        bool Required { get; set; }

        /// <summary>
        /// Gets a value specifying whether the field is hidden.
        /// </summary>
        bool Hidden { get; set; }

        /// <summary>
        /// Gets a value specifying whether the field is read-only.
        /// </summary>
        bool ReadOnly { get; set; }

        /// <summary>
        /// Gets a value specifying whether the field allows multiple values.
        /// </summary>
        bool AllowMultipleValues { get; set; }

        /// <summary>
        /// Gets a value that specifies whether the field is shown in a new form.
        /// </summary>
        bool ShowInNewForm { get; set; }

        /// <summary>
        /// Gets a value that specifies whether the field is shown in a edit form.
        /// </summary>
        bool ShowInEditForm { get; set; }

        /// <summary>
        /// Gets a value that specifies whether if this field can be sorted.
        /// </summary>
        bool Sortable { get; set; }

        /// <summary>
        /// Gets a value that specifies whether this field can be filtered.
        /// </summary>
        bool Filterable { get; set; }

        /// <summary>
        /// Gets a value that specifies whether a field is Multi-Value.
        /// </summary>
        bool IsMultiValueField { get; set; }

        /// <summary>
        /// Each of these six gets the list, the view, the item and the raw stored value, so a field
        /// type can turn one raw value into different results.
        /// </summary>
        object GetValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue);
        /// <summary>
        /// The display variant returns object, not string, so callers should not assume the result
        /// is text.
        /// </summary>
        object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue);
        /// <summary>
        /// The group and filter methods come in value and display pairs, like GetValue and
        /// GetDisplayValue, and take the same four arguments.
        /// </summary>
        object GetGroupValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue);
        object GetGroupDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue);
        object GetFilterValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue);
        object GetFilterDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue);
    }
}
