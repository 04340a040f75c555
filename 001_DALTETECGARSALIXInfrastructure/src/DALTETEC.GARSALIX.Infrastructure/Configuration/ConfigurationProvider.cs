namespace DALTETEC.GARSALIX.Infrastructure.Configuration
{
    /// <summary>
    /// Base of the configuration sections that keep their values through the configuration service's keys.
    /// </summary>
    public abstract class ConfigurationProvider
    {
        protected ConfigurationProvider(IConfigurationService configurationService)
        {
            ConfigurationService = configurationService;
        }

        public IConfigurationService ConfigurationService { get; private set; }
    }
}
