using System;
using System.Windows.Threading;

using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Composition.Containers;
using DALTETEC.GARSALIX.Infrastructure.Composition.Providers;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.Threading;
using DALTETEC.GARSALIX.SharePoint.Client.Services;

namespace DALTETEC.GARSALIX.Tests
{
    /// <summary>
    /// A part composed as its bootstrapper composes it, up to its WPF registrations, which cannot load under Mono: the
    /// Infrastructure assembly's provider, the part's configuration provider and the other types its provider registers,
    /// the container as service locator, then the configuration run.
    /// </summary>
    internal static class TestComposition
    {
        public static IConfigurationService StartConfiguration(Type configurationProviderType, params Type[] partTypes)
        {
            // The test thread's dispatcher is handed to DispatcherHelper before any part is
            // created.
            DispatcherHelper.CurrentDispatcher = Dispatcher.CurrentDispatcher;
            var container = new CompositionContainer();
            // Only the Infrastructure assembly is scanned here; the part's own types come in
            // through the caller's registrations.
            container.SetCompositionProviders(new[] { new ComposableAssemblyProvider(typeof(IConfigurationService).Assembly.Location).GetCompositionProvider() });
            container.RegisterType(typeof(IConfigurationProvider), configurationProviderType, CreationPolicy.Singleton);
            foreach (var partType in partTypes)
            {
                container.RegisterType(partType);
            }

            // Each call replaces the static locator with a new container, so instances resolved
            // from an earlier composition stay on the old one.
            ServiceLocator.SetLocatorProvider(() => container);
            // Parts that ask for IServiceLocator receive this same container.
            container.RegisterInstance(typeof(IServiceLocator), container);

            var configurationService = ServiceLocator.Current.GetInstance<IConfigurationService>();
            configurationService.Run();
            return configurationService;
        }

        /// <summary>
        /// The Infrastructure and SharePoint parts composed as Addin composes them (both providers run under Mono), with the
        /// container as service locator; the caller registers what else its job needs, then runs the configuration.
        /// </summary>
        public static CompositionContainer ComposeSharePoint()
        {
            DispatcherHelper.CurrentDispatcher = Dispatcher.CurrentDispatcher;
            var container = new CompositionContainer();
            // Here the locator is set before the providers are added, unlike StartConfiguration.
            ServiceLocator.SetLocatorProvider(() => container);
            container.RegisterInstance(typeof(IServiceLocator), container);
            container.SetCompositionProviders(new[]
            {
                new ComposableAssemblyProvider(typeof(IConfigurationService).Assembly.Location).GetCompositionProvider(),
                new ComposableAssemblyProvider(typeof(SPListService).Assembly.Location).GetCompositionProvider(),
            });
            // Run is not called here. The caller must register its own types first, because the
            // run comes after registration.
            return container;
        }
    }
}
