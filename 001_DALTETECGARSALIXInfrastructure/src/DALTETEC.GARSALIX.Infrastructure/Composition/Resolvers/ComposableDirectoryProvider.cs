using System.Collections.Generic;
using System.IO;
using System.Linq;

using DALTETEC.GARSALIX.Infrastructure.Composition.Providers;

namespace DALTETEC.GARSALIX.Infrastructure.Composition.Resolvers
{
    /// <summary>
    /// Gathers the composition providers of the assemblies (libraries and programs) in a directory.
    /// </summary>
    public class ComposableDirectoryProvider
    {
        public ComposableDirectoryProvider(string directoryPath)
        {
            Files = Directory.GetFiles(directoryPath, "*.dll").Concat(Directory.GetFiles(directoryPath, "*.exe")).ToList();
        }

        /// <summary> Gets the assembly files to compose; callers may remove some. </summary>
        public List<string> Files { get; private set; }

        public ICompositionProvider[] GetComposableAssemblyProviders()
        {
            return Files.Select(file => new ComposableAssemblyProvider(file).GetCompositionProvider())
                .Where(provider => provider != null)
                .ToArray();
        }
    }
}
