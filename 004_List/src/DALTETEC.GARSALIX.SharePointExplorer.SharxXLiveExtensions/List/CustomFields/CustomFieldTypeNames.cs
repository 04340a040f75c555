/*
 * Gathers the type names of the custom fields in one place. CustomFieldsProvider compares field
 * Type attributes against these names without regard to case, and field classes such as IconField
 * and DisplayValueAsIconField assign them to TypeName.
 */
using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields
{
    public static class CustomFieldTypeNames
    {
        public static readonly string BravaViewerField = "BravaViewerField";
        public static readonly string ContactLookupField = "ContactLookup";
        /// <summary>
        /// CustomFieldsProvider also maps the literal type "DueDateIconDisplay2013" to the field
        /// built for this name.
        /// </summary>
        public static readonly string DisplayValueAsIconField = "DisplayValueAsIcon";
        public static readonly string DisplayValueAsIcon2013Field = "DisplayValueAsIcon2013";
        public static readonly string FileManagerStatusField = "FileManagerStatusField";
        public static readonly string IconField = "IconField";
        public static readonly string SmartActionProField = "SmartActionPro";
        public static readonly string SmartActionProExecuteField = "SmartActionProExecute";
        public static readonly string VizitDocIconField = "VizitDocIconField";
    }
}
