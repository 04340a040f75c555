using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

using DALTETEC.GARSALIX.Infrastructure;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Composition.Containers;
using DALTETEC.GARSALIX.Infrastructure.Composition.Providers;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.Localization;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.Themes;
using DALTETEC.GARSALIX.Infrastructure.Threading;

namespace DALTETEC.GARSALIX.Cleaner
{
    /// <summary>
    /// The class that will house and compose the application parts.
    /// </summary>
    public sealed class Bootstrapper : ICompositeApplicationBootstrapper
    {
        /// <summary>
        /// Initializes the Bootstrapper class.
        /// </summary>
        public Bootstrapper()
        {
            // Composition happens in the constructor, so the container and the service locator
            // exist before Run is called.
            Initialize();
        }

        /// <summary>
        /// Gets the current Dispatcher of this composite application.
        /// </summary>
        public Dispatcher CurrentDispatcher { get; private set; }

        /// <summary>
        /// Gets the IoC composition container for dependency injection.
        /// </summary>
        public ICompositionContainer Container { get; private set; }

        /// <summary>
        /// Gets the logger implementation for presentation purposes.
        /// </summary>
        public ILogger Logger { get; private set; }

        /// <summary>
        /// Gets the configuration service.
        /// </summary>
        public IConfigurationService ConfigurationService { get; private set; }

        /// <summary>
        /// Gets the localization service.
        /// </summary>
        public ILocalizationService LocalizationService { get; private set; }

        /// <summary>
        /// Gets the themes service.
        /// </summary>
        public IThemeService ThemeService { get; private set; }

        /// <summary>
        /// Runs the application.
        /// </summary>
        public void Run()
        {
            //
            // Run the services.
            //
            this.ConfigurationService = Container.GetInstance<IConfigurationService>();
            // Configuration starts first, then localization and themes. App.OnStartup reads the
            // configuration provider right after Run, so the configuration service must have run
            // by then.
            this.ConfigurationService.Run();

            this.LocalizationService = Container.GetInstance<ILocalizationService>();
            this.LocalizationService.Run();

            this.ThemeService = Container.GetInstance<IThemeService>();
            this.ThemeService.Run();
        }

        /// <summary>
        /// Initialize this composite application.
        /// </summary>
        private void Initialize()
        {
            // Keeps the dispatcher of the thread that builds the bootstrapper. From OnStartup,
            // that is the UI thread.
            DispatcherHelper.CurrentDispatcher = Dispatcher.CurrentDispatcher;

            Container = new CompositionContainer();

            var compositionProviders = new List<ICompositionProvider>();
            // Two providers: the infrastructure assembly, found through IConfigurationService, and
            // this assembly, which adds the registrations from CompositionProvider.
            compositionProviders.Add(new ComposableAssemblyProvider(typeof(IConfigurationService).Assembly.Location).GetCompositionProvider());
            compositionProviders.Add(new ComposableAssemblyProvider(this.GetType().Assembly.Location).GetCompositionProvider());

            Container.SetCompositionProviders(compositionProviders.ToArray());

            // The lambda reads Container each time it is called, so the locator returns whatever
            // Container holds at that moment.
            ServiceLocator.SetLocatorProvider(new ServiceLocatorProvider(() =>
            {
                return Container;
            }));
            // Registering the container as IServiceLocator lets composed types receive it by
            // injection.
            Container.RegisterInstance(typeof(IServiceLocator), Container);
        }
    }
}
