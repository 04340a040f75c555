/*
 * Implements the configuration manager contract as a no-op. Load, Save and every setter do
 * nothing, and nothing is stored. Every getter returns the caller's default, and both queries
 * report false. Code wired to it therefore runs on built-in defaults and can't keep any change.
 */
namespace DALTETEC.GARSALIX.Infrastructure.Configuration
{
    /// <summary>
    /// Empty implementation for IConfigurationManager
    /// </summary>
    public class EmptyConfigurationManager : IConfigurationManager
    {
        #region IConfigurationManager implementation

        /// <see cref="IConfigurationManager"/>
        public void Load()
        {
        }

        /// <see cref="IConfigurationManager"/>
        public void Save()
        {
        }

        /// <see cref="IConfigurationManager"/>
        public bool HasValue(string keyName, string propertyName)
        {
            // No key is ever stored, so every lookup reports the value as absent.
            return false;
        }

        /// <see cref="IConfigurationManager"/>
        public bool CanChangeValue(string keyName, string propertyName)
        {
            // Returning false tells callers that no value can be changed here.
            return false;
        }

        /// <see cref="IConfigurationManager"/>
        public string GetStringValue(string keyName, string propertyName, string defaultValue)
        {
            // With no storage, the caller's default is the result: a default of "Blue" returns
            // "Blue". The bool and int getters below work the same way.
            return defaultValue;
        }

        /// <see cref="IConfigurationManager"/>
        public void SetStringValue(string keyName, string propertyName, string value)
        {
        }

        /// <see cref="IConfigurationManager"/>
        public bool GetBoolValue(string keyName, string propertyName, bool defaultValue)
        {
            return defaultValue;
        }

        /// <see cref="IConfigurationManager"/>
        public void SetBoolValue(string keyName, string propertyName, bool value)
        {
        }

        /// <see cref="IConfigurationManager"/>
        public int GetIntValue(string keyName, string propertyName, int defaultValue)
        {
            return defaultValue;
        }

        /// <see cref="IConfigurationManager"/>
        public void SetIntValue(string keyName, string propertyName, int value)
        {
        }

        #endregion
    }
}
