using System;
using System.Reflection;
using DALTETEC.GARSALIX.Outlook.Settings;

namespace DALTETEC.GARSALIX.SharePointExplorer.Settings
{
    /// <summary>
    /// Application information
    /// </summary>
    public sealed class AppInfo : IAppInfo
    {
        /// <summary>
        /// Each lookup takes the first attribute of its type, ignoring inherited ones. An absent
        /// attribute yields an empty array, and indexing it throws, so the assembly must carry all
        /// three. The null checks only cover the cast.
        /// </summary>
        public AppInfo()
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            AssemblyProductAttribute productAssemblyAttribute = executingAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false)[0] as AssemblyProductAttribute;
            if (productAssemblyAttribute != null)
            {
                Name = productAssemblyAttribute.Product;
            }
            AssemblyInformationalVersionAttribute assemblyVersionAttribute = executingAssembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false)[0] as AssemblyInformationalVersionAttribute;
            if (assemblyVersionAttribute != null)
            {
                Version = assemblyVersionAttribute.InformationalVersion;
            }
            AssemblyCopyrightAttribute assemblyCopyright = executingAssembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0] as AssemblyCopyrightAttribute;
            if (assemblyCopyright != null)
            {
                Copyright = assemblyCopyright.Copyright;
            }
        }

        /// <summary>
        /// Gets the copyright.
        /// </summary>
        /// <value>The copyright.</value>
        public string Copyright { get; private set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public string Version { get; private set; }
    }
}
