/*
 * Builds a field object from a list and its XML field definition. Registered custom providers are
 * asked first, the built-in provider is the fallback, and the first non-null result is returned.
 * The constructor fills both provider lists: the built-in list holds a single FieldProvider, and
 * the custom list comes from the service locator, or is empty if resolving fails. The class itself
 * implements ISPFieldProvider, so it can stand where a single provider is expected. Id gets a new
 * GUID string for each instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.Extensibility.List.View;
using DALTETEC.GARSALIX.SharePointExplorer.List.Fields;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Services
{
    internal sealed class ListFieldProviderService : IListFieldProviderService, ISPFieldProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ListFieldProviderService" /> class.
        /// </summary>
        public ListFieldProviderService()
        {
            Id = Guid.NewGuid().ToString();
            ResolveBuiltInFieldProviders();
            ResolveCustomFieldProviders();
        }
        private List<ISPFieldProvider> BuiltInFieldProviders { get; set; }
        private List<ICustomFieldProvider> CustomFieldProviders { get; set; }
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Creates a field from the specified configuration node.
        /// </summary>
        public ISPField CreateField(ISPList spList, XmlNode xmlField)
        {
            ISPField spField = null;

            try
            {
                foreach (var customFieldProvider in CustomFieldProviders)
                {
                    try
                    {
                        // A throwing custom provider is logged at Low priority and skipped, so the
                        // next custom provider still gets its turn.
                        spField = customFieldProvider.CreateField(spList, xmlField);
                    }
                    catch (Exception ex)
                    {
                        Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Low);
                    }

                    if (spField != null)
                    {
                        break;
                    }
                }

                // Built-in providers run only when no custom provider produced a field. For
                // example, if custom A returns null and B returns a field, B's field is returned
                // and FieldProvider is never called.
                if (spField == null)
                {
                    foreach (var builtInFieldProvider in BuiltInFieldProviders)
                    {
                        // Here an exception is not caught per provider. It reaches the outer
                        // catch, is logged at Medium priority, and the method returns null.
                        spField = builtInFieldProvider.CreateField(spList, xmlField);

                        if (spField != null)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Medium);
            }

            return spField;
        }
        private void ResolveBuiltInFieldProviders()
        {
            BuiltInFieldProviders = new List<ISPFieldProvider>();
            BuiltInFieldProviders.Add(new FieldProvider());
        }
        private void ResolveCustomFieldProviders()
        {
            try
            {
                CustomFieldProviders = ServiceLocator.Current.GetAllInstances<ICustomFieldProvider>().ToList();
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Debug, Priority.Medium);
            }

            // Ensures CreateField can iterate the list even when the service locator threw.
            if (CustomFieldProviders == null)
            {
                CustomFieldProviders = new List<ICustomFieldProvider>();
            }
        }
    }
}
