using System;
using System.Reflection;

namespace DALTETEC.GARSALIX.Infrastructure.Composition.Providers
{
    /// <summary>
    /// Loads an assembly and hands back its composition provider, the class {AssemblyName}.CompositionProvider.
    /// </summary>
    public class ComposableAssemblyProvider
    {
        public ComposableAssemblyProvider(string assemblyPath)
        {
            AssemblyPath = assemblyPath;
        }

        public string AssemblyPath { get; private set; }

        /// <summary> Gets the composition provider of the assembly, or null when it has none. </summary>
        public ICompositionProvider GetCompositionProvider()
        {
            Assembly assembly;
            try
            {
                assembly = Assembly.LoadFrom(AssemblyPath);
            }
            catch (BadImageFormatException)
            {
                return null;
            }
            // Example: an assembly named "A.B" must contain "A.B.CompositionProvider" with a
            // public parameterless constructor.
            var providerType = assembly.GetType(assembly.GetName().Name + ".CompositionProvider");

            return providerType == null ? null : (ICompositionProvider)Activator.CreateInstance(providerType);
        }
    }
}
