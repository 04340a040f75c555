/*
 * Chooses WPF data templates for list cells, column headers, group-by row headers and filter
 * menus. Custom template providers are asked in order, and a built-in FieldTemplateProvider is the
 * fallback. Each lookup stops at the first provider that returns a non-null template, and any
 * other out values come from that same call. The constructor resolves custom providers once from
 * the service locator, or uses an empty list on failure. If one custom provider throws, the rest
 * of the custom loop is skipped: the exception is logged and the built-in provider is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.Extensibility.List.View;
using DALTETEC.GARSALIX.SharePointExplorer.List.Providers;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Services
{
    internal sealed class ListFieldTemplateProviderService : IListFieldTemplateProviderService
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ListFieldTemplateProviderService"/> class.
        /// </summary>
        public ListFieldTemplateProviderService()
        {
            ResolveBuiltInTemplateProvider();
            ResolveCustomFieldTemplateProviders();
        }
        #endregion
        #region Fields
        /// <summary>
        /// Created in the constructor. Every Get method calls it without a null check whenever no
        /// custom template was found.
        /// </summary>
        internal FieldTemplateProvider builtInTemplateProvider = null;
        private List<ICustomFieldTemplateProvider> customFieldTemplateProviders = null;
        #endregion
        #region IListFieldTemplateProviderService implementation
        public void GetCellTemplate(ISPList spList, ISPView spView, ISPField spField, out DataTemplate dataTemplate, out IListFieldLayoutManager layoutManager)
        {
            dataTemplate = null;
            layoutManager = null;
            // Both custom and built-in providers report into this local. It is copied to the
            // IListFieldLayoutManager out parameter at the end, which depends on
            // ICustomFieldLayoutManager being assignable to that interface.
            ICustomFieldLayoutManager customLayoutManager = null;

            try
            {
                foreach (var customFieldTemplateProvider in customFieldTemplateProviders)
                {
                    // Each call overwrites customLayoutManager, including calls that return no
                    // template, so the value left is from the provider whose template was used.
                    customFieldTemplateProvider.GetCellTemplate(spList, spView, spField, out dataTemplate, out customLayoutManager);
                    if (dataTemplate != null)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Medium);
            }

            // Default to the standard providers.
            if (dataTemplate == null)
            {
                // The fallback overwrites customLayoutManager too, so a layout manager from a
                // custom provider that gave no template is dropped. An exception here is not
                // caught in this method.
                builtInTemplateProvider.GetCellTemplate(spList, spView, spField, out dataTemplate, out customLayoutManager);
            }

            // layoutManager stays null unless the chosen provider supplied one.
            if (customLayoutManager != null)
            {
                layoutManager = customLayoutManager;
            }
        }
        public void GetColumnHeaderTemplate(ISPList spList, ISPView spView, ISPField spField, out DataTemplate dataTemplate)
        {
            dataTemplate = null;

            try
            {
                foreach (var customFieldTemplateProvider in customFieldTemplateProviders)
                {
                    customFieldTemplateProvider.GetColumnHeaderTemplate(spList, spView, spField, out dataTemplate);
                    if (dataTemplate != null)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Medium);
            }

            // Default to the standard providers.
            if (dataTemplate == null)
            {
                builtInTemplateProvider.GetColumnHeaderTemplate(spList, spView, spField, out dataTemplate);
            }
        }
        public void GetGroupByRowHeaderTemplate(ISPList spList, ISPView spView, ISPField spField, out DataTemplate dataTemplate, out bool canHandleMouseClickEvents)
        {
            dataTemplate = null;
            canHandleMouseClickEvents = false;

            try
            {
                foreach (var customFieldTemplateProvider in customFieldTemplateProviders)
                {
                    // The flag comes from the same call that supplied the template. If provider A
                    // returns no template with true and B returns a template with false, the
                    // result is false.
                    customFieldTemplateProvider.GetGroupByRowHeaderTemplate(spList, spView, spField, out dataTemplate, out canHandleMouseClickEvents);
                    if (dataTemplate != null)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Medium);
            }

            // Default to the standard providers.
            if (dataTemplate == null)
            {
                // The fallback also sets canHandleMouseClickEvents, replacing any value left by
                // custom providers that returned no template.
                builtInTemplateProvider.GetGroupByRowHeaderTemplate(spList, spView, spField, out dataTemplate, out canHandleMouseClickEvents);
            }
        }
        public void GetFilterMenuTemplate(ISPList spList, ISPView spView, ISPField spField, out DataTemplate dataTemplate)
        {
            dataTemplate = null;

            try
            {
                foreach (var customFieldTemplateProvider in customFieldTemplateProviders)
                {
                    customFieldTemplateProvider.GetFilterMenuTemplate(spList, spView, spField, out dataTemplate);
                    if (dataTemplate != null)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Medium);
            }

            // Default to the standard providers.
            if (dataTemplate == null)
            {
                builtInTemplateProvider.GetFilterMenuTemplate(spList, spView, spField, out dataTemplate);
            }
        }
        #endregion
        #region Private methods
        private void ResolveBuiltInTemplateProvider()
        {
            builtInTemplateProvider = new FieldTemplateProvider();
        }
        private void ResolveCustomFieldTemplateProviders()
        {
            try
            {
                customFieldTemplateProviders = ServiceLocator.Current.GetAllInstances<ICustomFieldTemplateProvider>().ToList();
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Debug, Priority.Medium);
            }
            // Ensures every Get method can iterate the list even when the service locator threw.
            if (customFieldTemplateProviders == null)
            {
                customFieldTemplateProviders = new List<ICustomFieldTemplateProvider>();
            }
        }
        #endregion
    }
}
