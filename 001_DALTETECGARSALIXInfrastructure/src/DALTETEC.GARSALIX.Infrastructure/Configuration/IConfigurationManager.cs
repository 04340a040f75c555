/*
 * Declares a store addressed by a key name plus a property name. It has string, bool and int
 * getters that take defaults, matching setters, existence and changeability checks, and explicit
 * Load and Save.
 */
namespace DALTETEC.GARSALIX.Infrastructure.Configuration
{
    /// <summary>
    /// A store of values by key and property name.
    /// </summary>
    public interface IConfigurationManager
    {
        void Load();

        void Save();

        bool HasValue(string keyName, string propertyName);

        bool CanChangeValue(string keyName, string propertyName);

        string GetStringValue(string keyName, string propertyName, string defaultValue);

        void SetStringValue(string keyName, string propertyName, string value);

        bool GetBoolValue(string keyName, string propertyName, bool defaultValue);

        void SetBoolValue(string keyName, string propertyName, bool value);

        int GetIntValue(string keyName, string propertyName, int defaultValue);

        void SetIntValue(string keyName, string propertyName, int value);
    }
}
