/*
 * Registers the cleaner's configuration provider, shell window and shell view model with the
 * composition container; nothing further happens once composition completes.
 */
using DALTETEC.GARSALIX.Cleaner.ViewModels;
using DALTETEC.GARSALIX.Cleaner.Views;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Configuration;

namespace DALTETEC.GARSALIX.Cleaner
{
    public sealed class CompositionProvider : ICompositionProvider
    {
        public void ComposeParts(ICompositionContainer compositionContainer)
        {
            // The singleton policy means every request for IConfigurationProvider gets the same
            // instance, so loaded settings are shared.
            compositionContainer.RegisterType(typeof(IConfigurationProvider), typeof(ConfigurationProvider), CreationPolicy.Singleton);

            compositionContainer.RegisterType(typeof(Shell));
            compositionContainer.RegisterType(typeof(ShellViewModel));
        }

        public void OnCompositionComplete(ICompositionContainer compositionContainer)
        {
        }
    }
}
