/*
 * Checks the upload's name rules without contacting SharePoint. Each test builds an UploadService
 * over the test configuration, adds file items to an UploadItemCollection and runs GetIssues for
 * one issue type. A configuration switch decides whether a broken name is reported for a later
 * FixIssues call or corrected during GetIssues itself, so each test sets its switch before the
 * service is created.
 */
using System.Linq;
using System.Threading;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Models;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Services;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Utilities;
using Xunit;
using ConfigurationProvider = DALTETEC.GARSALIX.SharePointExplorer.ConfigurationProvider;

namespace DALTETEC.GARSALIX.Tests.Explorer
{
    /// <summary>
    /// The upload's name and path checks (UploadService.GetIssues / FixIssues with the SharePoint name rules), as the
    /// upload dialog runs them before anything is sent to SharePoint.
    /// </summary>
    public class UploadNameRulesTests
    {
        /// <summary>
        /// The alias above makes this the explorer's ConfigurationProvider, not the infrastructure
        /// class of the same name.
        /// </summary>
        private static IConfigurationService StartConfiguration()
        {
            return TestComposition.StartConfiguration(typeof(ConfigurationProvider));
        }

        private static IUploadItem AddFile(UploadItemCollection items, string fileName)
        {
            // FileRef is built from the folder argument and the item's Name, as the first test's
            // last assertion shows after a rename.
            var item = new UploadFileItem(fileName, "Untitled", "sites/a/Shared Documents", "/tmp/" + fileName, null);
            items.Add(item);
            return item;
        }

        [Fact]
        public void Invalid_name_is_reported_then_renamed_without_the_characters_SharePoint_refuses()
        {
            var configurationService = StartConfiguration();
            // Turned off so the invalid characters survive GetIssues and come back as an issue
            // instead of being removed during the check.
            configurationService.GetConfigurationProvider<ConfigurationProvider>().UploadAutomaticallyRemoveInvalidCharactersFromNames = false;
            // The two null dependencies are not reached by these name checks.
            var uploadService = new UploadService(configurationService, new UploadPathUtility(), null, null);
            var context = new UploadContext();
            var items = new UploadItemCollection();
            IUploadItem invalid = AddFile(items, "Offer: Q1?.docx");
            // A valid name in the same collection shows that only the offending item is reported.
            AddFile(items, "Budget.xlsx");

            IUploadIssueCollection issues = uploadService.GetIssues(context, items, UploadIssueType.InvalidName, CancellationToken.None);

            Assert.Same(invalid, issues.Single().Item);

            IUploadIssueCollection fixedIssues = uploadService.FixIssues(context, items, issues, CancellationToken.None);

            Assert.True(fixedIssues.Single().IsFixed);
            // Only ':' and '?' are removed, so "Offer: Q1?.docx" keeps the space after the colon
            // and becomes "Offer Q1.docx".
            Assert.Equal("Offer Q1.docx", invalid.Name);
            Assert.Equal("sites/a/Shared Documents/Offer Q1.docx", invalid.FileRef);
        }

        [Fact]
        public void Too_long_name_is_shortened_to_the_SharePoint_limit_when_the_setting_is_on()
        {
            var configurationService = StartConfiguration();
            configurationService.GetConfigurationProvider<ConfigurationProvider>().UploadAutomaticallyShortenLongNames = true;
            var uploadService = new UploadService(configurationService, new UploadPathUtility(), null, null);
            var items = new UploadItemCollection();
            // 200 characters plus ".docx" gives a 205-character name, longer than the limit.
            IUploadItem longName = AddFile(items, new string('a', 200) + ".docx");

            IUploadIssueCollection issues = uploadService.GetIssues(new UploadContext(), items, UploadIssueType.InvalidPath, CancellationToken.None);

            // With the switch on, the long name is shortened during GetIssues, so no issue is left
            // to fix.
            Assert.Empty(issues);
            Assert.Equal(UploadPathUtility.MaxNameLength, longName.Name.Length);
            // The cut is taken from the stem and the extension survives.
            Assert.EndsWith("a.docx", longName.Name);
        }
    }
}
