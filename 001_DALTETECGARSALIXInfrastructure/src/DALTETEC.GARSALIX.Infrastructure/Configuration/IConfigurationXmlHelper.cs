using System.Xml;

namespace DALTETEC.GARSALIX.Infrastructure.Configuration
{
    /// <summary>
    /// Reads and writes the keys of a configuration XML document; a user value wins over a global one.
    /// </summary>
    public interface IConfigurationXmlHelper
    {
        XmlDocument CreateXmlDocument();

        string GetValueAsString(string key, XmlDocument xmlGlobalConfiguration, XmlDocument xmlUserConfiguration, string defaultValue);

        bool GetValueAsBool(string key, XmlDocument xmlGlobalConfiguration, XmlDocument xmlUserConfiguration, bool defaultValue);

        int GetValueAsInt(string key, XmlDocument xmlGlobalConfiguration, XmlDocument xmlUserConfiguration, int defaultValue);

        void SetRawValue(string key, string value, XmlDocument xmlConfiguration);
    }
}
