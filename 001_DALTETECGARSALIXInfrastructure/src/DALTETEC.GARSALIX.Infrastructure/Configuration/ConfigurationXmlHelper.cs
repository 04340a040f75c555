/*
 * Keeps key-value pairs as add elements under the root of a configuration XmlDocument. Lookups
 * check the user document before the global one and take the first matching element among the
 * root's direct children. The typed getters parse that string and fall back to the caller's
 * default. Writes touch one document, updating the first match or appending a new element.
 */
using System.Globalization;
using System.Xml;

namespace DALTETEC.GARSALIX.Infrastructure.Configuration
{
    /// <summary>
    /// Keeps the keys as &lt;add key="..." value="..." /&gt; elements under a &lt;configuration&gt; root.
    /// </summary>
    public class ConfigurationXmlHelper : IConfigurationXmlHelper
    {
        private const string RootElementName = "configuration";
        private const string ItemElementName = "add";

        /// <see cref="IConfigurationXmlHelper"/>
        public XmlDocument CreateXmlDocument()
        {
            var document = new XmlDocument();
            // The declaration goes in first and the root second, so DocumentElement is the root
            // that SetRawValue appends to.
            document.AppendChild(document.CreateXmlDeclaration("1.0", "utf-8", null));
            document.AppendChild(document.CreateElement(RootElementName));
            return document;
        }

        /// <see cref="IConfigurationXmlHelper"/>
        public string GetValueAsString(string key, XmlDocument xmlGlobalConfiguration, XmlDocument xmlUserConfiguration, string defaultValue)
        {
            var element = FindElement(key, xmlUserConfiguration) ?? FindElement(key, xmlGlobalConfiguration);
            // A matching element with no value attribute gives an empty string, not the default.
            return element == null ? defaultValue : element.GetAttribute("value");
        }

        /// <see cref="IConfigurationXmlHelper"/>
        public bool GetValueAsBool(string key, XmlDocument xmlGlobalConfiguration, XmlDocument xmlUserConfiguration, bool defaultValue)
        {
            bool value;
            // bool.TryParse accepts "true" or "false" in any case; anything else, including a
            // missing key, gives the default.
            return bool.TryParse(GetValueAsString(key, xmlGlobalConfiguration, xmlUserConfiguration, null), out value) ? value : defaultValue;
        }

        /// <see cref="IConfigurationXmlHelper"/>
        public int GetValueAsInt(string key, XmlDocument xmlGlobalConfiguration, XmlDocument xmlUserConfiguration, int defaultValue)
        {
            int value;
            // Parsing is invariant with NumberStyles.Integer: " -12 " gives -12, while "1,000"
            // fails and returns the default.
            return int.TryParse(GetValueAsString(key, xmlGlobalConfiguration, xmlUserConfiguration, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        /// <see cref="IConfigurationXmlHelper"/>
        public void SetRawValue(string key, string value, XmlDocument xmlConfiguration)
        {
            var element = FindElement(key, xmlConfiguration);
            if (element == null)
            {
                element = xmlConfiguration.CreateElement(ItemElementName);
                element.SetAttribute("key", key);
                // A new key is added as the last child of the root.
                xmlConfiguration.DocumentElement.AppendChild(element);
            }

            element.SetAttribute("value", value ?? string.Empty);
        }

        private static XmlElement FindElement(string key, XmlDocument xmlConfiguration)
        {
            // Null documents count as empty, so a missing global file simply never matches.
            if (xmlConfiguration == null || xmlConfiguration.DocumentElement == null)
            {
                return null;
            }

            // Only direct children are searched; with duplicate keys the first one wins for both
            // reads and writes.
            foreach (XmlNode node in xmlConfiguration.DocumentElement.ChildNodes)
            {
                var element = node as XmlElement;
                if (element != null && element.Name == ItemElementName && element.GetAttribute("key") == key)
                {
                    return element;
                }
            }

            return null;
        }
    }
}
