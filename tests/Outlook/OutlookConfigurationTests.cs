/*
 * Tests the Outlook configuration provider, which OnLoad fills from two XML documents of add
 * elements, each with a key and a value under a configuration root. The first test reads values
 * from both documents through typed properties, changes two of them and captures ToXml. It then
 * loads that output as the second document of a fresh provider and checks that the changes carry
 * over. The second test shows that keys absent from both documents give an empty string and false.
 */
using System.Xml;

using DALTETEC.GARSALIX.Infrastructure.Configuration;
using Xunit;

using OutlookConfigurationProvider = DALTETEC.GARSALIX.Outlook.ConfigurationProvider;

namespace DALTETEC.GARSALIX.Tests.Outlook
{
    public class OutlookConfigurationTests
    {
        /// <summary>
        /// Wraps the given add elements in a configuration root so a test can build a document from
        /// one string. An empty body gives a root with no children, which is how both tests supply
        /// an empty document.
        /// </summary>
        private static XmlDocument Xml(string body)
        {
            var document = new XmlDocument();
            document.LoadXml("<configuration>" + body + "</configuration>");
            return document;
        }

        [Fact]
        public void Provider_reads_its_values_and_writes_the_user_ones_back()
        {
            var provider = new OutlookConfigurationProvider(new ConfigurationXmlHelper());
            // The support and product-info keys go in the first document and the developer-mode
            // flag in the second, and the assertions below read values from both.
            provider.OnLoad(
                Xml("<add key=\"support.email_address\" value=\"support@example.com\" />" +
                    "<add key=\"settings.info.product_info.link_title\" value=\"Product page\" />" +
                    "<add key=\"settings.info.product_info.link_url\" value=\"https://example.com/product\" />"),
                Xml("<add key=\"diagnostics.enable_developer_mode\" value=\"true\" />"));

            Assert.Equal("DALTETEC.GARSALIX.Outlook", provider.Name);
            Assert.Equal("support@example.com", provider.SupportEmailAddress);
            Assert.Equal("Product page", provider.SettingsInfoProductInfoLinkTitle);
            Assert.Equal("https://example.com/product", provider.SettingsInfoProductInfoLinkUrl);
            Assert.True(provider.DiagnosticsEnableDeveloperMode);

            // These two assignments are what ToXml must carry over, and IsDirty is checked only
            // after OnSave has run on the changed provider.
            provider.SupportEmailAddress = "help@example.com";
            provider.DiagnosticsEnableDeveloperMode = false;
            var written = provider.ToXml();
            provider.OnSave();

            var reloaded = new OutlookConfigurationProvider(new ConfigurationXmlHelper());
            // The fresh provider gets an empty first document, so the changed values it reports
            // can only come from the ToXml output passed as the second one.
            reloaded.OnLoad(Xml(string.Empty), written);
            Assert.Equal("help@example.com", reloaded.SupportEmailAddress);
            Assert.False(reloaded.DiagnosticsEnableDeveloperMode);
            Assert.False(provider.IsDirty);
        }

        [Fact]
        public void Missing_values_fall_back_to_defaults()
        {
            var provider = new OutlookConfigurationProvider(new ConfigurationXmlHelper());
            // With nothing to read, the email address falls back to an empty string rather than
            // null, and the flag falls back to false.
            provider.OnLoad(Xml(string.Empty), Xml(string.Empty));

            Assert.Equal(string.Empty, provider.SupportEmailAddress);
            Assert.False(provider.DiagnosticsEnableDeveloperMode);
        }
    }
}
