/*
 * Checks how ConfigurationProvider merges two configuration documents over its defaults and writes
 * them back, and how ConfigurationXmlHelper falls back to a default when a stored value cannot be
 * parsed.
 */
using System.Xml;

using ConfigurationProvider = DALTETEC.GARSALIX.Infrastructure.ConfigurationProvider;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using Xunit;

namespace DALTETEC.GARSALIX.Tests.Infrastructure
{
    public class ConfigurationTests
    {
        private static XmlDocument Xml(string body)
        {
            var document = new XmlDocument();
            // Wraps add elements in a configuration root, the shape that OnLoad and the helper
            // read.
            document.LoadXml("<configuration>" + body + "</configuration>");
            return document;
        }

        [Fact]
        public void Provider_reads_defaults_then_user_over_global_and_writes_back()
        {
            var helper = new ConfigurationXmlHelper();
            var provider = new ConfigurationProvider(helper);

            // Null documents leave the defaults in place.
            provider.OnLoad(null, null);
            Assert.Equal("Blue", provider.Theme);
            Assert.True(provider.TaskPaneUseOfficeTheme);
            Assert.Equal("en-US", provider.Language);

            provider.OnLoad(
                Xml("<add key=\"Theme\" value=\"Dark\" /><add key=\"localization.language\" value=\"de-DE\" />"),
                Xml("<add key=\"Theme\" value=\"Green\" /><add key=\"taskpane.use_office_theme\" value=\"False\" />"));
            // Theme is Dark in the first document and Green in the second, and the second wins;
            // keys set in only one document, such as the language, come from that document.
            Assert.Equal("Green", provider.Theme);
            Assert.False(provider.TaskPaneUseOfficeTheme);
            Assert.Equal("de-DE", provider.Language);

            provider.Theme = "Purple";
            Assert.True(provider.IsDirty);

            var reloaded = new ConfigurationProvider(helper);
            // ToXml holds the merged values, including those from the first document, so loading
            // it alone restores all three.
            reloaded.OnLoad(null, provider.ToXml());
            Assert.Equal("Purple", reloaded.Theme);
            Assert.False(reloaded.TaskPaneUseOfficeTheme);
            Assert.Equal("de-DE", reloaded.Language);
        }

        [Fact]
        public void Unparsable_values_fall_back_to_the_default()
        {
            var helper = new ConfigurationXmlHelper();
            var user = Xml("<add key=\"flag\" value=\"maybe\" /><add key=\"count\" value=\"x\" />");

            // "maybe" is not a boolean and "x" is not a number, so the defaults passed in come
            // back.
            Assert.True(helper.GetValueAsBool("flag", null, user, true));
            Assert.Equal(7, helper.GetValueAsInt("count", null, user, 7));
        }
    }
}
