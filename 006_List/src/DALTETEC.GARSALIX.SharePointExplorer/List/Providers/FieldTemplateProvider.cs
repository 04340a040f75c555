/*
 * Chooses WPF templates for list columns by field type. For a cell it returns a DataTemplate from
 * application resources plus a matching layout manager; for a column header it returns only the
 * template. Type checks run in a fixed order and the first match wins. Fields that match none fall
 * back to common templates, chosen by whether the field holds multiple values and, for cells, by
 * the ListViewLineBreak setting, which also picks between multi-line and single-line Note cells.
 * Configuration is fetched once in the constructor, and group-by row headers and filter menus get
 * no custom template.
 */
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Providers
{
    using DALTETEC.GARSALIX.Infrastructure.Composition;
    using DALTETEC.GARSALIX.Infrastructure.Configuration;
    using DALTETEC.GARSALIX.SharePoint.Client;
    using DALTETEC.GARSALIX.SharePointExplorer.Extensibility.List.View;
    using DALTETEC.GARSALIX.SharePointExplorer.List.Fields;
    using DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView;
    using DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Fields.Attachments;
    using DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Fields.Common;
    using DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Fields.Currency;
    using DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Fields.DocIcon;
    using DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Fields.LinkFilename;
    using DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Fields.LinkTitle;
    using DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Fields.Note;
    using DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Fields.Number;
    using DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Fields.Url;
    using System;
    using System.ComponentModel.Composition;
    using System.Windows;
    using ConfigurationProvider = DALTETEC.GARSALIX.SharePointExplorer.ConfigurationProvider;

    internal sealed class FieldTemplateProvider : ICustomFieldTemplateProvider
    {
        private bool isLoaded = false;
        /// <summary>
        /// Fetched once, but ListViewLineBreak is read from it on every GetCellTemplate call.
        /// </summary>
        private ConfigurationProvider configurationProvider = null;

        public FieldTemplateProvider()
        {
            // Resolved in the constructor, so the configuration service must be registered with
            // the locator before this provider is created.
            var configurationService = ServiceLocator.Current.GetInstance<IConfigurationService>();
            this.configurationProvider = configurationService.GetConfigurationProvider<ConfigurationProvider>();
        }

        #region ICustomFieldTemplateProvider Members

        /// <summary>
        /// Every path through this method assigns both out values. FindResource throws if a key is
        /// missing, and the as-cast gives a null template if the resource is not a DataTemplate.
        /// </summary>
        public void GetCellTemplate(ISPList spList, ISPView spView, ISPField spField, out DataTemplate dataTemplate, out ICustomFieldLayoutManager layoutManager)
        {
            // Init out params.
            dataTemplate = null;
            layoutManager = null;

            // Find custom DataTemplate and CustomFieldLayoutManager, by the field type.
            if (spField is AttachmentsField)
            {
                // Attachment field.
                dataTemplate = Application.Current.FindResource(FieldTemplateNames.AttachmentsFieldCellTemplate) as DataTemplate;
                layoutManager = new AttachmentsFieldLayoutManager();
                return;
            }

            if (spField is CurrencyField)
            {
                // Currency field.
                dataTemplate = Application.Current.FindResource(FieldTemplateNames.CurrencyFieldCellTemplate) as DataTemplate;
                layoutManager = new CurrencyFieldLayoutManager();
                return;
            }

            if (spField is DocIconField)
            {
                // DocIcon field.
                dataTemplate = Application.Current.FindResource(FieldTemplateNames.DocIconFieldCellTemplate) as DataTemplate;
                layoutManager = new DocIconFieldLayoutManager();
                return;
            }

            if (spField is LinkFilenameField)
            {
                // LinkFilename field.
                dataTemplate = Application.Current.FindResource(FieldTemplateNames.LinkFilenameFieldSingleLineCellTemplate) as DataTemplate;
                layoutManager = new LinkFilenameFieldLayoutManager();
                return;
            }

            if (spField is LinkTitleField)
            {
                // LinkTitle field.
                dataTemplate = Application.Current.FindResource(FieldTemplateNames.LinkTitleFieldSingleLineCellTemplate) as DataTemplate;
                layoutManager = new LinkTitleFieldLayoutManager();
                return;
            }

            if (spField is UrlField)
            {
                // Url field.
                var urlField = (UrlField)spField;
                // Format is compared to the field's IMAGE_FORMAT_NAME ignoring case; a match
                // selects the image template with UrlFieldLayoutManager(true), anything else the
                // hyperlink template with false. A null Format throws NullReferenceException,
                // which this method does not catch.
                if (urlField.Format.Equals(urlField.IMAGE_FORMAT_NAME, StringComparison.InvariantCultureIgnoreCase))
                {
                    dataTemplate = Application.Current.FindResource(FieldTemplateNames.UrlFieldImageCellTemplate) as DataTemplate;
                    layoutManager = new UrlFieldLayoutManager(true);
                }
                else
                {
                    dataTemplate = Application.Current.FindResource(FieldTemplateNames.UrlFieldHyperlinkCellTemplate) as DataTemplate;
                    layoutManager = new UrlFieldLayoutManager(false);
                }
                return;
            }

            if (spField is NoteField)
            {
                // Note field.
                if (this.configurationProvider.ListViewLineBreak)
                {
                    dataTemplate = Application.Current.FindResource(FieldTemplateNames.NoteFieldMultiLineCellTemplate) as DataTemplate;
                    layoutManager = new NoteFieldLayoutManager(true);
                }
                else
                {
                    dataTemplate = Application.Current.FindResource(FieldTemplateNames.NoteFieldSingleLineCellTemplate) as DataTemplate;
                    layoutManager = new NoteFieldLayoutManager(false);
                }
                return;
            }

            if (spField is NumberField)
            {
                // Number field.
                dataTemplate = Application.Current.FindResource(FieldTemplateNames.NumberFieldCellTemplate) as DataTemplate;
                layoutManager = new NumberFieldLayoutManager();
                return;
            }


            // Else render common cell.
            if (this.configurationProvider.ListViewLineBreak)
            {
                if (spField.IsMultiValueField)
                {
                    dataTemplate = Application.Current.FindResource(FieldTemplateNames.CommonMultiValueFieldMultiLineCellTemplate) as DataTemplate;
                    layoutManager = new CommonMultiValueFieldLayoutManager(true);
                }
                else
                {
                    dataTemplate = Application.Current.FindResource(FieldTemplateNames.CommonSingleValueFieldMultiLineCellTemplate) as DataTemplate;
                    layoutManager = new CommonSingleValueFieldLayoutManager();
                }
            }
            else
            {
                if (spField.IsMultiValueField)
                {
                    dataTemplate = Application.Current.FindResource(FieldTemplateNames.CommonMultiValueFieldSingleLineCellTemplate) as DataTemplate;
                    layoutManager = new CommonMultiValueFieldLayoutManager(false);
                }
                else
                {
                    dataTemplate = Application.Current.FindResource(FieldTemplateNames.CommonSingleValueFieldSingleLineCellTemplate) as DataTemplate;
                    layoutManager = new CommonSingleValueFieldLayoutManager();
                }
            }
        }

        /// <summary>
        /// Only attachments, currency, doc icon and number fields get their own header template;
        /// all others, including LinkFilename, Url and Note, use the common header.
        /// </summary>
        public void GetColumnHeaderTemplate(ISPList spList, ISPView spView, ISPField spField, out DataTemplate dataTemplate)
        {
            // Init out params.
            dataTemplate = null;

            // Find custom DataTemplate, by the field type.
            if (spField is AttachmentsField)
            {
                // Attachment field.
                dataTemplate = Application.Current.FindResource(FieldTemplateNames.AttachmentsFieldColumnHeaderTemplate) as DataTemplate;
                return;
            }

            if (spField is CurrencyField)
            {
                // Currency field.
                dataTemplate = Application.Current.FindResource(FieldTemplateNames.CurrencyFieldColumnHeaderTemplate) as DataTemplate;
                return;
            }

            if (spField is DocIconField)
            {
                // DocIcon field.
                dataTemplate = Application.Current.FindResource(FieldTemplateNames.DocIconFieldColumnHeaderTemplate) as DataTemplate;
                return;
            }

            if (spField is NumberField)
            {
                // Number field.
                dataTemplate = Application.Current.FindResource(FieldTemplateNames.NumberFieldColumnHeaderTemplate) as DataTemplate;
                return;
            }

            // Else column header template.
            dataTemplate = Application.Current.FindResource(FieldTemplateNames.CommonFieldColumnHeaderTemplate) as DataTemplate;
        }

        /// <summary>
        /// Always yields a null template and false, so this provider supplies no group header and
        /// no click handling.
        /// </summary>
        public void GetGroupByRowHeaderTemplate(ISPList spList, ISPView spView, ISPField spField, out DataTemplate dataTemplate, out bool canHandleMouseClickEvents)
        {
            // Init out params.
            dataTemplate = null;
            canHandleMouseClickEvents = false;
        }

        /// <summary>
        /// Always yields a null template, so this provider supplies no filter menu.
        /// </summary>
        public void GetFilterMenuTemplate(ISPList spList, ISPView spView, ISPField spField, out DataTemplate dataTemplate)
        {
            // Init out params.
            dataTemplate = null;
        }

        #endregion ICustomFieldTemplateProvider Members
    }
}
