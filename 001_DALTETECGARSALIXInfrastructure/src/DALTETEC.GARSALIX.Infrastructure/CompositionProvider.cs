/*
 * Registers the Infrastructure services with the container. ComposeParts maps seven service
 * interfaces to implementations, all with the Singleton policy, and OnCompositionComplete does
 * nothing. ComposableAssemblyProvider finds this class by the assembly name followed by
 * ".CompositionProvider" and creates it through its parameterless constructor, so it must keep
 * that name and constructor.
 */
namespace DALTETEC.GARSALIX.Infrastructure
{
    using Composition;
    using Configuration;
    using Input;
    using Localization;
    using Serialization;
    using Themes;
    using Themes.Services;

    /// <summary>
    /// Registers the Infrastructure services.
    /// </summary>
    public sealed class CompositionProvider : ICompositionProvider
    {
        /// <see cref="ICompositionProvider"/>
        public void ComposeParts(ICompositionContainer compositionContainer)
        {
            // Singleton asks for one instance for the whole application, so each service below is
            // shared by every part that resolves it.
            compositionContainer.RegisterType(typeof(IConfigurationXmlHelper), typeof(ConfigurationXmlHelper), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(IConfigurationService), typeof(ConfigurationService), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(IConfigurationProvider), typeof(ConfigurationProvider), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(ILocalizationService), typeof(LocalizationService), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(IThemeService), typeof(ThemeService), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(IKeyboardInputService), typeof(KeyboardInputService), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(ISerializationService), typeof(SerializationService), CreationPolicy.Singleton);
        }

        /// <see cref="ICompositionProvider"/>
        public void OnCompositionComplete(ICompositionContainer compositionContainer)
        {
        }
    }
}
