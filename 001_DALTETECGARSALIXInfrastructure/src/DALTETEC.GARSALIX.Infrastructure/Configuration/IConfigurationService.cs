namespace DALTETEC.GARSALIX.Infrastructure.Configuration
{
    /// <summary>
    /// Loads and saves the configuration sections of every part, and names the product's folders.
    /// </summary>
    public interface IConfigurationService
    {
        string TempPath { get; }

        string CachePath { get; }

        string LogsPath { get; }

        string ConfigurationPath { get; }

        string GlobalConfigurationPath { get; }

        void Run();

        void Save();

        T GetConfigurationProvider<T>();

        T Get<T>(string key);

        void Set<T>(string key, T value);
    }
}
