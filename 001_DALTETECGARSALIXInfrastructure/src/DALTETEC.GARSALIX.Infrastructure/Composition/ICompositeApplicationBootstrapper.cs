/*
 * Describes the host through which a composite application reaches its shared services: the UI
 * dispatcher, the composition container, logging, configuration, localization and theming.
 */
using System.Windows.Threading;

using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.Localization;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.Themes;

namespace DALTETEC.GARSALIX.Infrastructure.Composition
{
    /// <summary>
    /// The host of a composite application and its services.
    /// </summary>
    public interface ICompositeApplicationBootstrapper
    {
        Dispatcher CurrentDispatcher { get; }

        ICompositionContainer Container { get; }

        ILogger Logger { get; }

        IConfigurationService ConfigurationService { get; }

        ILocalizationService LocalizationService { get; }

        IThemeService ThemeService { get; }
    }
}
