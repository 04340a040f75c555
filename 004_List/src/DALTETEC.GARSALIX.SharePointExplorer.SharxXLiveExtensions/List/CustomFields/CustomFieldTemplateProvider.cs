using System;
using System.Collections.Generic;
using System.Linq;

using DALTETEC.GARSALIX.SharePoint.Client;

using DALTETEC.GARSALIX.SharePointExplorer.Extensibility.List.View;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.Icon;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.SmartActionPro;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.Vizit;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.Brava;
using System.Windows;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.DisplayValueAsIcon;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.DisplayValueAsIcon2013;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.FileManagerStatus;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields {
    /// <summary>
    /// Maps custom field types to the WPF templates declared in CustomFieldTemplates.xaml. Fields
    /// without a mapping get null, which leaves rendering to the default.
    /// </summary>
    public class CustomFieldTemplateProvider : ICustomFieldTemplateProvider {
        public CustomFieldTemplateProvider() {
            // Information: "Application.Current" must be called from current sharxlive app domain
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() {
                Source = new Uri("pack://application:,,,/DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions;component/List/Templates/CustomFieldTemplates.xaml"),
            });
        }

        /// <summary>
        /// Gets the data template for a ListView cell if display customization is supported by this particular field.
        /// </summary>
        /// <param name="spList">Provides the list where the field belongs to.</param>
        /// <param name="spView">Provides the view where the field belongs to.</param>
        /// <param name="spField">Provides the list field to get the file icon for.</param>
        /// <param name="dataTemplate">Defines the cell data template to return or null.</param>
        public void GetCellTemplate(ISPList spList, ISPView spView, ISPField spField, out DataTemplate dataTemplate, out Extensibility.List.View.ICustomFieldLayoutManager layoutManager) {
			// Both outputs start as null. This provider never supplies a layout manager, and
			// unmatched fields keep the default cell.
			dataTemplate = null;
            layoutManager = null;

            // Only CustomFieldBase subclasses are considered. Built-in fields always get null
            // here.
            if (spField is CustomFieldBase) {
                // The "is" checks also match subclasses, so the first matching branch wins. Keep a
                // derived field type above its base type in this chain.
                if (spField is Brava.BravaViewerField) {
                    // FindResource throws if the key is missing from the merged resources. "as
                    // DataTemplate" yields null if the key holds some other resource type.
                    dataTemplate = Application.Current.FindResource(CustomFieldTemplateNames.BravaViewerFieldCellTemplate) as DataTemplate;
                } else if (spField is DisplayValueAsIcon.DisplayValueAsIconField) {
                    dataTemplate = Application.Current.FindResource(CustomFieldTemplateNames.DisplayValueAsIconFieldCellTemplate) as DataTemplate;
                } else if (spField is DisplayValueAsIcon2013.DisplayValueAsIcon2013Field) {
                    dataTemplate = Application.Current.FindResource(CustomFieldTemplateNames.DisplayValueAsIcon2013FieldCellTemplate) as DataTemplate;
                } else if (spField is FileManagerStatus.FileManagerStatusField) {
                    dataTemplate = Application.Current.FindResource(CustomFieldTemplateNames.FileManagerStatusFieldCellTemplate) as DataTemplate;
                } else if (spField is Icon.IconField) {
                    dataTemplate = Application.Current.FindResource(CustomFieldTemplateNames.IconFieldCellTemplate) as DataTemplate;
                } else if (spField is SmartActionPro.SmartActionProField) {
                    dataTemplate = null;
                } else if (spField is SmartActionPro.SmartActionProExecuteField) {
                    dataTemplate = null;
                } else if (spField is Vizit.VizitDocIconField) {
                    dataTemplate = Application.Current.FindResource(CustomFieldTemplateNames.VizitDocIconFieldCellTemplate) as DataTemplate;
                }
            }
        }

        /// <summary>
        /// Gets the data template for a ListView column header if display customization is supported by this particular field.
        /// </summary>
        /// <param name="spList">Provides the list where the field belongs to.</param>
        /// <param name="spView">Provides the view where the field belongs to.</param>
        /// <param name="spField">Provides the list field to get the file icon for.</param>
        /// <param name="dataTemplate">Defines the header data template to return or null.</param>
        public void GetColumnHeaderTemplate(ISPList spList, ISPView spView, ISPField spField, out DataTemplate dataTemplate) {
            // Column headers are never customized.
            dataTemplate = null;
        }

        /// <summary>
        /// Gets the data template for a ListView filter menu if display customization is supported by this particular field.
        /// </summary>
        /// <param name="spList">Provides the list where the field belongs to.</param>
        /// <param name="spView">Provides the view where the field belongs to.</param>
        /// <param name="spField">Provides the list field to get the file icon for.</param>
        /// <param name="dataTemplate">Defines the filter data template to return or null.</param>
        public void GetFilterMenuTemplate(ISPList spList, ISPView spView, ISPField spField, out DataTemplate dataTemplate) {
            // The filter menu is never customized.
            dataTemplate = null;
        }

        /// <summary>
        /// Gets the data template for a ListView group by row header if display customization is supported by this particular field.
        /// </summary>
        /// <param name="spList">Provides the list where the field belongs to.</param>
        /// <param name="spView">Provides the view where the field belongs to.</param>
        /// <param name="spField">Provides the list field to get the file icon for.</param>
        /// <param name="dataTemplate">Defines the group by row header data template to return or null.</param>
        public void GetGroupByRowHeaderTemplate(ISPList spList, ISPView spView, ISPField spField, out DataTemplate dataTemplate, out bool canHandleMouseClickEvents) {
            // Group rows keep the default header, and mouse clicks are never claimed for them.
            dataTemplate = null;
            canHandleMouseClickEvents = false;
        }
    }
}
