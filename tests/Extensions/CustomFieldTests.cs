/*
 * Checks the extension field types against list schema XML without a server or UI. Each test
 * builds a field node with the Field helper, creates the field directly or through
 * CustomFieldsProvider, then calls GetDisplayValue with raw values in the stored formats.
 * FakeResourceProvider records every download, so a test can tell whether an icon came from the
 * view's resource cache. The FileManager status values are built by StatusValue from plugin rows
 * whose change-session day orders them in time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Caching;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.Brava;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.ContactLookup;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.DisplayValueAsIcon;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.DisplayValueAsIcon2013;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.FileManagerStatus;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.FileManagerStatus.Core;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.Icon;
using DALTETEC.GARSALIX.Tests.SharePoint;
using Xunit;

namespace DALTETEC.GARSALIX.Tests.Extensions
{
    /// <summary>
    /// The custom field types the extensions plug into the explorer's list views (no WPF: fields and display values).
    /// </summary>
    public class CustomFieldTests
    {
        /// <summary>
        /// Expected folder of the status images, rooted at the library's web URL; the tests compare
        /// full image URLs against it.
        /// </summary>
        private const string FileManagerImages = SharePointXml.WebUrl + "/_layouts/15/images/DALTETEC.Sharxx.FileManager.Main/";

        /// <summary>
        /// The same instant is written into each status value and expected back from it, so one
        /// constant ties both ends of the round trip.
        /// </summary>
        private static readonly DateTime StatusLastChange = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void FieldsAreCreatedByTheirSchemaType()
        {
            ISPList list = SharePointXml.LoadLibrary();
            // The provider is built with null; creating fields by schema type needs nothing from
            // that argument in these cases.
            var provider = new CustomFieldsProvider(null);

            Assert.IsType<IconField>(provider.CreateField(list, Field("Type='IconField' Name='Logo'")));
            // The schema type name does not map one to one onto the class name: this due-date type
            // yields the older icon field, while the next one yields the 2013 class.
            Assert.IsType<DisplayValueAsIconField>(provider.CreateField(list, Field("Type='DueDateIconDisplay2013' Name='Due'")));
            Assert.IsType<DisplayValueAsIcon2013Field>(provider.CreateField(list, Field("Type='DisplayValueAsIcon2013' Name='State'")));
            Assert.IsType<FileManagerStatusField>(provider.CreateField(list, Field("Type='FileManagerStatusField' Name='FmStatus'")));

            ISPField contacts = provider.CreateField(list, Field("Type='ContactLookup' Name='Contacts'"));
            Assert.IsType<ContactLookupField>(contacts);
            Assert.True(contacts.IsMultiValueField);

            // A computed field is a Brava viewer column when it renders through the Igc script of the server version.
            var brava = Assert.IsType<BravaViewerField>(provider.CreateField(list, Field("Type='Computed' Name='Brava' JSLink='/_layouts/15/Igc/ViewColumn.js'")));
            Assert.Equal("/_layouts/15/Igc", brava.IgcFolderUrl);
            // The same computed field whose script path lacks the "15" folder is not a viewer
            // column at all, so the provider returns null.
            Assert.Null(provider.CreateField(list, Field("Type='Computed' Name='Brava' JSLink='/_layouts/Igc/ViewColumn.js'")));

            // Standard types are left to the explorer's own field provider.
            Assert.Null(provider.CreateField(list, Field("Type='Text' Name='Title'")));
        }

        [Fact]
        public void DisplayValueAsIconShowsTheConfiguredIconOfTheValue()
        {
            ISPList list = SharePointXml.LoadLibrary();
            var resources = new FakeResourceProvider();
            var view = new SPView { ResourceProvider = resources };
            // The four lists run in parallel by index: the icon, operator, value and tooltip at
            // index 1 all belong to the value "Late".
            string values = "<Values><IconUrlList><string>/_layouts/images/ok.png</string><string>/_layouts/images/late.png</string></IconUrlList>" +
                            "<OperatorsList><string>Eq</string><string>Eq</string></OperatorsList>" +
                            "<ValuesList><string>Done</string><string>Late</string></ValuesList>" +
                            "<TooltipList><string>Done</string><string>Overdue</string></TooltipList></Values>";
            var field = new DisplayValueAsIconField(list, Field("Type='DisplayValueAsIcon' Name='State'", ValuesCustomization(values)));

            Assert.Equal(new List<string> { "/_layouts/images/ok.png", "/_layouts/images/late.png" }, field.IconUrlList);
            Assert.Equal(new List<string> { "Done", "Overdue" }, field.TooltipList);

            // The raw value holds the item value and the icon's relative path, separated by ";#";
            // the resource URL comes back made absolute against the web URL.
            var icon = Assert.IsAssignableFrom<ISPResource>(field.GetDisplayValue(list, view, null, "Late;#/_layouts/images/late.png"));
            Assert.Equal(SharePointXml.WebUrl + "/_layouts/images/late.png", icon.Url);

            // The icon is downloaded once, then taken from the view's resource cache.
            Assert.Same(icon, field.GetDisplayValue(list, view, null, "Late;#/_layouts/images/late.png"));
            Assert.Single(resources.Downloads);

            // A value without a configured icon shows nothing.
            Assert.Null(field.GetDisplayValue(list, view, null, "Unknown"));

            // A 2013 field of a list's schema takes its own icons, not those of the field before it.
            XmlNode fields = SharePointXml.Load("<Fields xmlns='http://schemas.microsoft.com/sharepoint/soap/'>" + Icon2013Field("A", "a.png") + Icon2013Field("B", "b.png") + "</Fields>");
            // ChildNodes[1] is field B, so only b.png may appear; picking up a.png as well would
            // show icons leaking from the preceding field.
            Assert.Equal(new List<string> { "/_layouts/images/b.png" }, new DisplayValueAsIcon2013Field(list, fields.ChildNodes[1]).IconUrlList);
        }

        /// <summary>
        /// Builds a 2013 icon field with one icon. The name is appended twice to complete the ID's
        /// last group, for example "0000000000" plus "AA", so names must be one hex digit each.
        /// </summary>
        private static string Icon2013Field(string name, string icon)
        {
            string values = "<Values><IconUrlList><string>/_layouts/images/" + icon + "</string></IconUrlList></Values>";
            return "<Field ID='{a1b2c3d4-0000-4000-8000-0000000000" + name + name + "}' DisplayName='" + name + "' Type='DisplayValueAsIcon2013' Name='" + name + "'>" +
                   ValuesCustomization(values) + "</Field>";
        }

        /// <summary>
        /// The values XML sits as text inside the Value element, so it is escaped first; unescaped,
        /// its tags would become child elements of Value.
        /// </summary>
        private static string ValuesCustomization(string values)
        {
            return "<Customization><ArrayOfProperty><Property><Name>Values</Name><Value>" + SecurityElementEscape(values) + "</Value></Property></ArrayOfProperty></Customization>";
        }

        [Fact]
        public void FileManagerStatusShowsTheErrorOfTheLastFailedPlugin()
        {
            ISPList list = SharePointXml.LoadLibrary();
            var resources = new FakeResourceProvider();
            var field = new FileManagerStatusField(list, Field("Type='FileManagerStatusField' Name='FmStatus'"));

            // A single failed row is enough: with nothing later to hide it, its short message
            // becomes the tooltip and the error image is shown.
            object rawValue = StatusValue(Row("38212c6c-69a0-4bc1-a21f-042c9a8774c7", PluginRowExecutionStatus.Failed, "Name does not match", 1));

            var displayValue = Assert.IsType<FileManagerStatusFieldCellDisplayValue>(field.GetDisplayValue(list, new SPView { ResourceProvider = resources }, null, rawValue));
            Assert.Equal("Name does not match", displayValue.TooltipText);
            Assert.Equal(FileManagerImages + "Error.png", displayValue.ImageResource.Url);
            // The stored status keeps the time of its last change.
            Assert.Equal(StatusLastChange, new FileManagerStatusFieldValue((string)rawValue).Status.LastChange.ToUniversalTime());
        }

        [Fact]
        public void FileManagerStatusErrorIsHiddenOnlyByALaterSuccessOfAHidingPlugin()
        {
            ISPList list = SharePointXml.LoadLibrary();
            var field = new FileManagerStatusField(list, Field("Type='FileManagerStatusField' Name='FmStatus'"));
            // The failed row's change session is on day 1, and each second row below is on day 2,
            // so the success is always the later entry.
            var readerFailed = Row("38212c6c-69a0-4bc1-a21f-042c9a8774c7", PluginRowExecutionStatus.Failed, "Name does not match", 1);

            // FileRenamer hides earlier errors when it succeeds; Validation does not.
            var renamed = (FileManagerStatusFieldCellDisplayValue)field.GetDisplayValue(list, new SPView { ResourceProvider = new FakeResourceProvider() }, null,
                StatusValue(readerFailed, Row("c01425c8-07cf-4576-b991-075944063596", PluginRowExecutionStatus.Successful, "Renamed", 2)));
            Assert.Equal("Status ok", renamed.TooltipText);
            Assert.Equal(FileManagerImages + "IconOK.png", renamed.ImageResource.Url);

            var validated = (FileManagerStatusFieldCellDisplayValue)field.GetDisplayValue(list, new SPView { ResourceProvider = new FakeResourceProvider() }, null,
                StatusValue(readerFailed, Row("ccdfbdfb-b01d-4e49-9d89-10fe2d4d5e28", PluginRowExecutionStatus.Successful, "Valid", 2)));
            Assert.Equal("Name does not match", validated.TooltipText);
            Assert.Equal(FileManagerImages + "Error.png", validated.ImageResource.Url);
        }

        [Fact]
        public void ContactLookupShowsAllContactsAndGroupsByTheFirst()
        {
            ISPList list = SharePointXml.LoadLibrary();
            var field = new ContactLookupField(list, Field("Type='ContactLookup' Name='Contacts'"));

            // The raw value alternates ID and name, separated by ";#"; the display value keeps
            // only the names, while grouping takes just the first. No view is needed.
            Assert.Equal(new List<string> { "Jane Doe", "John Roe" }, field.GetDisplayValue(list, null, null, "7;#Jane Doe;#8;#John Roe"));
            Assert.Equal("Jane Doe", field.GetGroupDisplayValue(list, null, null, "7;#Jane Doe;#8;#John Roe"));
        }

        #region Helpers

        /// <summary>
        /// Every test field gets the same fixed ID and display name; only the attributes and
        /// content differ. The SOAP namespace matches that of the schema XML the list comes from.
        /// </summary>
        private static XmlNode Field(string attributes, string content = "")
        {
            return SharePointXml.Load("<Field xmlns='http://schemas.microsoft.com/sharepoint/soap/' ID='{a1b2c3d4-0000-4000-8000-0000000000ff}' DisplayName='Custom' " + attributes + ">" + content + "</Field>");
        }

        private static string SecurityElementEscape(string xml)
        {
            return System.Security.SecurityElement.Escape(xml);
        }

        /// <summary>
        /// The day argument sets the date of the row's single change session, which is how the
        /// tests order rows in time.
        /// </summary>
        private static PluginRowStatus Row(string idPlugin, PluginRowExecutionStatus status, string message, int day)
        {
            var row = new PluginRowStatus { IdPlugin = new Guid(idPlugin), Status = status, ShortStatusMessage = message };
            row.ChangeSessions.Add(new ChangeSession { Executed = new DateTime(2024, 3, day, 12, 0, 0, DateTimeKind.Utc) });
            return row;
        }

        /// <summary>
        /// The field value as the FileManager stores it: the url-encoded JSON of the item status between ";#" marks.
        /// </summary>
        private static string StatusValue(params PluginRowStatus[] rows)
        {
            var status = new FileManagerItemStatus { LastChange = StatusLastChange };
            status.RowStatusPlugins.AddRange(rows);
            // Serializing the whole item status, not single rows, is what lets a test put several
            // plugin rows into one field value.
            return ";#" + HttpUtility.UrlEncode(new JavaScriptSerializer().Serialize(status)) + ";#";
        }

        /// <summary>
        /// Only the two download methods are implemented, and both record the URL; the other
        /// members throw, so a field that calls them fails the test.
        /// </summary>
        private sealed class FakeResourceProvider : ISPResourceProvider
        {
            public readonly List<string> Downloads = new List<string>();

            /// <summary>
            /// Each provider instance creates its own MemoryCache, so cached icons do not carry
            /// over from one test or view to the next.
            /// </summary>
            public ObjectCache Cache { get; } = new MemoryCache("CustomFieldTests");

            public ISPResource LoadFile(string filePath)
            {
                throw new NotSupportedException();
            }

            public ISPResource DownloadFile(string url, string filePath)
            {
                throw new NotSupportedException();
            }

            public ISPResource DownloadFile(string url)
            {
                Downloads.Add(url);
                // A fresh temporary path for each download makes every returned resource distinct,
                // so Assert.Same can only pass when the resource came from the cache.
                return new SPResource { Url = url, TempFilePath = "/tmp/" + Guid.NewGuid() };
            }

            public ISPResource DownloadData(string url)
            {
                Downloads.Add(url);
                return new SPResource { Url = url, Data = new byte[] { 1 } };
            }
        }

        #endregion
    }
}
