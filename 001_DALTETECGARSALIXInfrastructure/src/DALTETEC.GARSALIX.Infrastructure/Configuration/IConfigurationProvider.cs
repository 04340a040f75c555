using System.Xml;

namespace DALTETEC.GARSALIX.Infrastructure.Configuration
{
    /// <summary>
    /// A section of the configuration: loads its values from the global and the user XML and writes them back.
    /// </summary>
    public interface IConfigurationProvider
    {
        string Name { get; }

        bool IsDirty { get; set; }

        void OnLoad(XmlDocument xmlGlobalConfiguration, XmlDocument xmlUserConfiguration);

        void OnSave();

        XmlDocument ToXml();
    }
}
