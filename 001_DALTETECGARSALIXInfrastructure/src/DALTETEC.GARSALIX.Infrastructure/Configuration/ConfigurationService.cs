/*
 * Reads configuration XML from a machine-wide folder under common application data and a per-user
 * folder under roaming application data. Run loads the service's own global and user documents,
 * then gives every IConfigurationProvider from the service locator its own pair of documents. Get
 * reads a key from those documents and Set writes it into the user one, so Run must come before
 * Set and Save. Save writes the user document and the dirty sections only; global files are only
 * read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.IO;

namespace DALTETEC.GARSALIX.Infrastructure.Configuration
{
    /// <summary>
    /// Loads every registered configuration section from its global and user file, and saves the changed ones.
    /// A section's files are named after the section: {folder}\{Name}.config.
    /// </summary>
    public class ConfigurationService : IConfigurationService
    {
        /// <summary>
        /// File name of the service's own key-value documents behind Get and Set, kept apart from
        /// the per-section files.
        /// </summary>
        private const string ServiceSectionName = "DALTETEC.GARSALIX";

        private readonly IServiceLocator serviceLocator;
        private readonly IConfigurationXmlHelper configurationXmlHelper;
        /// <summary>
        /// Starts empty so that GetConfigurationProvider returns default before Run; Run replaces
        /// it with the locator's current list.
        /// </summary>
        private List<IConfigurationProvider> configurationProviders = new List<IConfigurationProvider>();
        /// <summary>
        /// Null when the global file is missing; lookups then fall back to the user value or the
        /// default.
        /// </summary>
        private XmlDocument xmlGlobalConfiguration;
        /// <summary>
        /// After Run this is set even on first start, because Run creates an empty document when
        /// the user file is missing.
        /// </summary>
        private XmlDocument xmlUserConfiguration;

        public ConfigurationService(IServiceLocator serviceLocator, IConfigurationXmlHelper configurationXmlHelper)
        {
            this.serviceLocator = serviceLocator;
            this.configurationXmlHelper = configurationXmlHelper;
        }

        /// <see cref="IConfigurationService"/>
        public string TempPath
        {
            get
            {
                var path = TempFolderHelper.GetTempRootFolderPath();
                // Creating the folder on each read lets callers write there at once;
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <see cref="IConfigurationService"/>
        public string CachePath
        {
            get { return EnsureFolder(Environment.SpecialFolder.LocalApplicationData, "Cache"); }
        }

        /// <see cref="IConfigurationService"/>
        public string LogsPath
        {
            get { return EnsureFolder(Environment.SpecialFolder.LocalApplicationData, "Logs"); }
        }

        /// <see cref="IConfigurationService"/>
        public string ConfigurationPath
        {
            // An empty sub-folder makes Path.Combine return the product folder itself, so user
            // files sit directly in the product folder under roaming application data.
            get { return EnsureFolder(Environment.SpecialFolder.ApplicationData, string.Empty); }
        }

        /// <see cref="IConfigurationService"/>
        public string GlobalConfigurationPath
        {
            // Unlike the other paths, this folder is not created, because it is only read; LoadXml
            // returns null for files missing there.
            get { return GetProductFolder(Environment.SpecialFolder.CommonApplicationData); }
        }

        /// <see cref="IConfigurationService"/>
        public void Run()
        {
            xmlGlobalConfiguration = LoadXml(GlobalConfigurationPath, ServiceSectionName);
            xmlUserConfiguration = LoadXml(ConfigurationPath, ServiceSectionName) ?? configurationXmlHelper.CreateXmlDocument();

            // Querying the locator again replaces any earlier list, so a second Run reloads every
            // section.
            configurationProviders = serviceLocator.GetAllInstances<IConfigurationProvider>().ToList();
            foreach (var configurationProvider in configurationProviders)
            {
                configurationProvider.OnLoad(
                    LoadXml(GlobalConfigurationPath, configurationProvider.Name),
                    LoadXml(ConfigurationPath, configurationProvider.Name));
                // Reset after OnLoad, so any changes made while loading don't count and Save skips
                // sections the user hasn't changed.
                configurationProvider.IsDirty = false;
            }
        }

        /// <see cref="IConfigurationService"/>
        public void Save()
        {
            // The user document is written on every Save, even when no key changed; the folder
            // exists because ConfigurationPath creates it.
            xmlUserConfiguration.Save(GetFilePath(ConfigurationPath, ServiceSectionName));

            foreach (var configurationProvider in configurationProviders.Where(p => p.IsDirty))
            {
                // Each dirty section's XML goes to its user file before its OnSave is called.
                configurationProvider.ToXml().Save(GetFilePath(ConfigurationPath, configurationProvider.Name));
                configurationProvider.OnSave();
            }
        }

        /// <see cref="IConfigurationService"/>
        public T GetConfigurationProvider<T>()
        {
            // Returns the first section of type T, or default(T) when none matches.
            return configurationProviders.OfType<T>().FirstOrDefault();
        }

        /// <see cref="IConfigurationService"/>
        public T Get<T>(string key)
        {
            var value = configurationXmlHelper.GetValueAsString(key, xmlGlobalConfiguration, xmlUserConfiguration, null);
            // The user value wins over the global one, and a missing key gives default(T). Values
            // convert with the invariant culture, so "1.5" becomes 1.5 as a double in any locale.
            // An empty or unparsable string makes ChangeType throw.
            return value == null ? default(T) : (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <see cref="IConfigurationService"/>
        public void Set<T>(string key, T value)
        {
            // Only the user document changes, so a global value stays but is shadowed; nothing
            // reaches disk until Save.
            configurationXmlHelper.SetRawValue(key, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), xmlUserConfiguration);
        }

        private static string EnsureFolder(Environment.SpecialFolder root, string subFolder)
        {
            var path = Path.Combine(GetProductFolder(root), subFolder);
            Directory.CreateDirectory(path);
            return path;
        }

        private static string GetProductFolder(Environment.SpecialFolder root)
        {
            // Appends the vendor and product folder names to the special folder's path; the folder
            // itself is not created here.
            return Path.Combine(Environment.GetFolderPath(root), "DALTETEC", "GARSALIX");
        }

        private static string GetFilePath(string folder, string sectionName)
        {
            // A section named Theme gives {folder}\Theme.config.
            return Path.Combine(folder, sectionName + ".config");
        }

        private static XmlDocument LoadXml(string folder, string sectionName)
        {
            var filePath = GetFilePath(folder, sectionName);
            // A missing file gives null instead of an exception; a file that exists but isn't
            // valid XML still makes Load throw.
            if (!File.Exists(filePath))
            {
                return null;
            }

            var document = new XmlDocument();
            document.Load(filePath);
            return document;
        }
    }
}
