/*
 * Exercises the SharePoint client model by building lists, views, queries, item collections and
 * search, content type and attachment collections from web service XML supplied by SharePointXml,
 * then checking the parsed properties and the CAML written back. Most tests start from
 * SharePointXml.LoadLibrary. The view, query and item tests look fields up in that list's Fields
 * collection, so the Assert.Same checks show that parsed field references resolve to the list's
 * own field objects. The stateless helpers on SPUtility and the Sx web model are checked directly
 * with literal inputs. IdFieldProvider shows an ISPFieldProvider replacing one schema field while
 * the built-in mapping creates the rest.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePoint.Sx;
using Xunit;

namespace DALTETEC.GARSALIX.Tests.SharePoint
{
    public class SharePointModelTests
    {
        [Fact]
        public void ListSchemaBecomesListWithFieldsAndSettings()
        {
            // LoadLibrary gives the document library that most other model tests build on; its
            // schema is the GetList fixture.
            ISPList list = SharePointXml.LoadLibrary();

            Assert.Equal(new Guid("6E0B3F4A-1D2C-4B5A-9C8D-7E6F5A4B3C2D"), list.Id);
            Assert.Equal(SPListType.DocumentLibrary, list.Type);
            Assert.True(list.IsDocumentLibrary);
            Assert.False(list.EnableFolderCreation);
            Assert.True(list.EnableMinorVersion);
            Assert.Equal("/sites/team/Shared Documents", list.RootFolder);
            Assert.Equal("http://sharepoint.test/sites/team/Shared Documents/Forms", list.FormsUrl);
            Assert.Equal("http://sharepoint.test/sites/team/_layouts/15", list.LayoutsFolderUrl);
            Assert.Equal("/sites/team/_layouts/15/images/itdl.png", list.ImageUrl);

            // Thirteen covers every field element parsed from the fixture, not only the ones whose
            // types are checked below.
            Assert.Equal(13, list.Fields.Count);
            Assert.IsType<SPFieldText>(list.Fields["Title"]);
            Assert.IsType<SPFieldFile>(list.Fields["FileLeafRef"]);
            Assert.IsType<SPFieldComputed>(list.Fields["LinkFilename"]);
            Assert.IsType<SPFieldDateTime>(list.Fields["Modified"]);
            Assert.IsType<SPFieldMultiLineText>(list.Fields["Notes"]);
            // IsType checks the exact type, so ID must come back as the plain SPField and not as
            // any subclass of it.
            Assert.IsType<SPField>(list.Fields["ID"]);

            // Multi-value user and lookup types are read as User and Lookup fields.
            ISPField customers = list.Fields["Customers"];
            Assert.IsType<SPFieldLookup>(customers);
            Assert.True(customers.AllowMultipleValues);
            Assert.False(customers.Sortable);
            // The lookup's List property holds the target list's GUID as a string, exactly as the
            // schema gives it.
            Assert.Equal("a0a0a0a0-1111-2222-3333-444444444444", ((ISPFieldLookup)customers).List);
            Assert.IsType<SPFieldUser>(list.Fields["Reviewers"]);
            Assert.IsType<SPFieldTaxonomyMulti>(list.Fields["Topics"]);

            // Notes and URL fields are not filterable unless the schema says so.
            Assert.False(list.Fields["Notes"].Filterable);
            Assert.True(list.Fields["Title"].Filterable);

            // Locale 1033 is the LCID for English (United States), the same culture the utility
            // test formats with.
            Assert.Equal(1033, list.RegionalSettings.Locale);
            Assert.Equal(300, list.RegionalSettings.TimeZone);
            Assert.False(list.RegionalSettings.Time24);
            Assert.True(list.RegionalSettings.Presence);

            // The fixture's version string is parsed into a four-part Version; the next test
            // changes it to show that the layouts URL depends on the major number.
            Assert.Equal(new Version(15, 0, 4569, 1000), list.ServerSettings.ServerVersion);
            Assert.True(list.ServerSettings.RecycleBinEnabled);
            Assert.Equal("/sites/team", list.ServerSettings.ServerRelativeUrl);
        }

        [Fact]
        public void ListOnSharePoint2010UsesTheOldLayoutsFolder()
        {
            // Only the version string changes: with major version 14 the layouts URL loses its
            // "/15" segment.
            string xml = SharePointXml.GetList.Replace("15.0.4569.1000", "14.0.7015.1000");
            // Passing null as the field provider leaves every field to the built-in mapping.
            ISPList list = new SPList(SharePointXml.LibraryNavigation(), null, SharePointXml.Load(xml));

            Assert.Equal("http://sharepoint.test/sites/team/_layouts", list.LayoutsFolderUrl);
        }

        [Fact]
        public void FieldProviderFieldReplacesTheBuiltInField()
        {
            ISPField custom = new SPField();
            // The provider is asked about each schema field. For ID it returns the given instance;
            // for every other field it returns null, and the built-in mapping creates that field
            // instead, which is why Title is still an SPFieldText.
            ISPList list = new SPList(SharePointXml.LibraryNavigation(), new IdFieldProvider(custom), SharePointXml.Load(SharePointXml.GetList));

            // Same, not Equal: the list must store the provider's object itself rather than a
            // copy.
            Assert.Same(custom, list.Fields["ID"]);
            Assert.IsType<SPFieldText>(list.Fields["Title"]);
        }

        [Fact]
        public void ViewSchemaBecomesViewWithFieldsAndQueryAndWritesBackTheSameCaml()
        {
            ISPList list = SharePointXml.LoadLibrary();

            // The view resolves its field references against this list, which is why the query
            // assertions below can use Assert.Same with list.Fields.
            SPView view = new SPView(SharePointXml.Load(SharePointXml.GetView), list);

            Assert.Equal("All Documents", view.DisplayName);
            Assert.True(view.DefaultView);
            Assert.True(view.Loaded);
            Assert.True(view.Paged);
            Assert.Equal(30, view.RowLimit);
            Assert.Equal("17", view.StyleId);
            // Visible fields keep the schema's order; FileRef is reported separately as a hidden
            // field.
            Assert.Equal(new[] { "LinkFilename", "Modified", "Editor" }, view.Fields.Select(f => f.InternalName));
            Assert.Equal(new[] { "FileRef" }, view.HiddenFields.Select(f => f.InternalName));

            ISPQuery query = view.Query;
            Assert.Equal(2, query.WhereFields.Count);
            // The second where field's WhereOperator, "And", is the operator that joins it to the
            // first.
            Assert.Equal("Eq", query.WhereFields[0].ValueOperator);
            Assert.Same(list.Fields["Category"], query.WhereFields[0].Field);
            Assert.Equal("Offers", query.WhereFields[0].Value);
            Assert.Equal("And", query.WhereFields[1].WhereOperator);
            // A value given as a child element rather than as text, such as <Today />, is kept as
            // its inner XML.
            Assert.Equal("<Today />", query.WhereFields[1].ValueInnerXml);
            ISPQueryOrderByField orderBy = query.OrderByFields.Single();
            Assert.Same(list.Fields["FileLeafRef"], orderBy.Field);
            Assert.False(orderBy.Ascending);
            Assert.True(query.GroupByFields.Collapse);
            Assert.Equal(30, query.GroupByFields.GroupLimit);
            Assert.Same(list.Fields["Category"], query.GroupByFields[0].Field);

            // CAML booleans are case-insensitive: the view writes "True" where SharePoint wrote "TRUE".
            string expected = SharePointXml.Load(SharePointXml.GetViewQuery).OuterXml;
            // GetQuery rebuilds CAML from the parsed model, so comparing it with the GetViewQuery
            // fixture checks a full parse and write round trip.
            string written = view.GetQuery().OuterXml;
            Assert.Equal(expected, written, StringComparer.OrdinalIgnoreCase);

            // GetAllViewFields returns the visible fields followed by the hidden ones, all in a
            // single node.
            XmlNode viewFields = view.GetAllViewFields();
            Assert.Equal(new[] { "LinkFilename", "Modified", "Editor", "FileRef" },
                viewFields.ChildNodes.Cast<XmlNode>().Select(n => n.Attributes["Name"].Value));
        }

        [Fact]
        public void QueryWritesUserFiltersOfOneFieldAsOrAndJoinsThemWithTheViewFilter()
        {
            ISPList list = SharePointXml.LoadLibrary();
            // The query passed to the constructor holds the view filter on Category; the three
            // entries added after it act as extra filters.
            SPQuery query = new SPQuery(SharePointXml.Load("<Query><Where><Eq><FieldRef Name='Category'/><Value Type='Text'>Offers</Value></Eq></Where></Query>"), list);
            // Two entries on the same field joined by "Or" are grouped into one Or element.
            query.WhereFields.Add(new SPQueryWhereField("Or", list.Fields["Editor"], "Text", "Eq", "Jane Doe", string.Empty));
            query.WhereFields.Add(new SPQueryWhereField("Or", list.Fields["Editor"], "Text", "Eq", "John Roe", string.Empty));
            // An empty value with "Eq" is written as IsNull, not as an Eq against an empty string.
            query.WhereFields.Add(new SPQueryWhereField("And", list.Fields["Title"], string.Empty, "Eq", string.Empty, string.Empty));

            XmlNode xmlQuery = query.ToXml(new XmlDocument());

            // In the expected structure, the outer And joins the view filter with an inner And,
            // and that inner And joins the Editor Or group with the Title IsNull.
            Assert.Equal(
                "<Query><Where><And>" +
                "<Eq><FieldRef Name=\"Category\" /><Value Type=\"Text\">Offers</Value></Eq>" +
                "<And><Or><Eq><FieldRef Name=\"Editor\" /><Value Type=\"Text\">Jane Doe</Value></Eq><Eq><FieldRef Name=\"Editor\" /><Value Type=\"Text\">John Roe</Value></Eq></Or>" +
                "<IsNull><FieldRef Name=\"Title\" /></IsNull></And>" +
                "</And></Where></Query>",
                xmlQuery.OuterXml);
        }

        [Fact]
        public void EmptyQueryWritesAnEmptyQueryElement()
        {
            // With no where, order or group entries, ToXml emits only a bare Query element.
            Assert.Equal("<Query />", new SPQuery().ToXml(new XmlDocument()).OuterXml);
        }

        [Fact]
        public void ListItemsBecomeItemsWithTheirFieldValues()
        {
            ISPList list = SharePointXml.LoadLibrary();

            SPItemCollection items = new SPItemCollection(list, null, list.Fields, SharePointXml.Load(SharePointXml.GetListItems));

            // ItemCount stays the string from the response, and the paging token is exposed
            // unchanged for requesting the next page.
            Assert.Equal("2", items.ItemCount);
            Assert.Equal("Paged=TRUE&p_ID=2", items.ListItemCollectionPositionNext);
            Assert.Equal(2, items.Count);

            ISPItem document = items[0];
            Assert.Equal("1", document.Id);
            Assert.False(document.IsFolder);
            Assert.True(document.CheckedOut);
            Assert.Equal("docx", document.DocIcon);
            // FileRef is expected without a leading slash.
            Assert.Equal("sites/team/Shared Documents/Offer.docx", document.FileRef);
            Assert.Equal("Offer.docx", document.FileLeafRef);
            // FileSize stays a string holding the byte count.
            Assert.Equal("20480", document.FileSize);
            Assert.Equal("Offer.docx", document.Title);
            Assert.Equal("Offers", document["Category"]);

            ISPField customers = list.Fields["Customers"];
            // Multi-value lookup, user and taxonomy values come back as a list of names with their
            // id prefixes removed, and the group display joins those names with "; ".
            Assert.Equal(new List<string> { "Contoso", "Fabrikam" }, customers.GetDisplayValue(list, null, document, document["Customers"]));
            Assert.Equal("Contoso; Fabrikam", customers.GetGroupDisplayValue(list, null, document, document["Customers"]));
            ISPField reviewers = list.Fields["Reviewers"];
            Assert.Equal(new List<string> { "Jane Doe", "John Roe" }, reviewers.GetDisplayValue(list, null, document, document["Reviewers"]));
            ISPField editor = list.Fields["Editor"];
            Assert.Equal("Jane Doe", editor.GetGroupDisplayValue(list, null, document, document["Editor"]));
            ISPField topics = list.Fields["Topics"];
            Assert.Equal(new List<string> { "Sales", "Legal" }, topics.GetDisplayValue(list, null, document, document["Topics"]));
            Assert.Equal("Sales; Legal", topics.GetGroupDisplayValue(list, null, document, document["Topics"]));
            Assert.Equal("Offer.docx", list.Fields["FileLeafRef"].GetDisplayValue(list, null, document, document["FileLeafRef"]));
            // The expected currency text is in the en-US style for locale 1033: a dollar sign,
            // comma grouping and two decimals.
            Assert.Equal("$1,234.50", list.Fields["Price"].GetDisplayValue(list, null, document, document["Price"]));
            // The group display of a date drops the time and uses month/day/year order.
            Assert.Equal("3/5/2024", list.Fields["Modified"].GetGroupDisplayValue(list, null, document, document["Modified"]));
            // Notes has no value for this item, and the indexer gives null rather than an empty
            // string.
            Assert.Null(document["Notes"]);

            ISPItem folder = items[1];
            Assert.True(folder.IsFolder);
            Assert.False(folder.CheckedOut);
            Assert.Equal("Archive", folder.Title);
            // The two-key indexer finds the item whose value in the given field equals the text;
            // here it must return the folder object itself.
            Assert.Same(folder, items[list.Fields["LinkFilename"], "Archive"]);
        }

        [Fact]
        public void UtilityParsesAndFormatsValues()
        {
            // Every formatting assertion below uses this culture, so it expects en-US separators
            // and date order.
            CultureInfo english = SPUtility.GetCultureInfoFromLCID(1033);

            // With true, each "id;#value" pair loses its id, so "3;#A;#5;#B" gives "A; B". With
            // false, the leading and trailing ";#" are trimmed and the inner ones become "; ".
            // Text without delimiters comes back unchanged.
            Assert.Equal("Contoso; Fabrikam", SPUtility.StripValueDelimter("3;#Contoso;#5;#Fabrikam", true));
            Assert.Equal("Red; Green", SPUtility.StripValueDelimter(";#Red;#Green;#", false));
            Assert.Equal("Plain", SPUtility.StripValueDelimter("Plain", true));
            Assert.Equal(new List<string> { "Contoso", "Fabrikam" }, SPUtility.ParseMultiColumnValue("3;#Contoso;#5;#Fabrikam", true));
            // A doubled ";;" is an escaped semicolon, so "A;;#B" stays one value and reads as
            // "A;#B". Without the flag the ids are kept, which is why the list starts with "3".
            Assert.Equal(new List<string> { "3", "A;#B" }, SPUtility.ParseMultiColumnValue("3;#A;;#B"));
            // A lone ";" followed by neither "#" nor ";" is malformed and throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => SPUtility.ParseMultiColumnValue("3;x"));

            // These values fit rounding bytes/1024 up: 0 stays 0, 500/1024 ≈ 0.49 gives 1, and
            // 20000/1024 ≈ 19.5 gives 20.
            Assert.Equal("0 KB", SPUtility.FormatSize(0, english));
            Assert.Equal("1 KB", SPUtility.FormatSize(500, english));
            Assert.Equal("20 KB", SPUtility.FormatSize(20000, english));

            DateTime modified = SPUtility.CreateDateTimeFromISO8601DateTimeString("2024-03-05T14:30:15Z");
            // The Z-suffixed string parses to a DateTime with the same clock values, and writing
            // that DateTime back gives the identical string.
            Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 15), modified);
            Assert.Equal("2024-03-05T14:30:15Z", SPUtility.CreateISO8601DateTimeFromSystemDateTime(modified));
            // true asks for the date only, without the time; text that doesn't parse gives null
            // rather than throwing.
            Assert.Equal("3/5/2024", SPUtility.FormatDate("2024-03-05 14:30:00", english, true));
            Assert.Null(SPUtility.FormatDate("not a date", english, false));

            // Entities are decoded, <br /> becomes a newline and the content of the style element
            // is dropped; -1 sets no length limit.
            Assert.Equal("a < b & \"c\"\nd", SPUtility.ConvertSimpleHtmlToText("<div>a &lt; b &amp; &quot;c&quot;<br /><style>x{}</style>d</div>", -1));
            // A positive limit cuts the text to that many characters.
            Assert.Equal("abc", SPUtility.ConvertSimpleHtmlToText("<b>abcdef</b>", 3));
            // An unmatched "<" opens a tag that never closes, so everything from it onward is
            // dropped.
            Assert.Equal("price ", SPUtility.ConvertSimpleHtmlToText("price <5", -1));
        }

        [Fact]
        public void WebsAreEqualByUrlAndFindTheirListsByRootFolder()
        {
            // Web URLs are compared without regard to case, so the first two webs are equal and
            // share a hash code.
            SxWeb web = new SxWeb { Info = new SxWebInfo { Url = "http://sharepoint.test/sites/Team" } };
            SxWeb sameWeb = new SxWeb { Info = new SxWebInfo { Url = "http://sharepoint.test/sites/team" } };
            SxWeb otherWeb = new SxWeb { Info = new SxWebInfo { Url = "http://sharepoint.test/sites/hr" } };

            Assert.True(web.Equals((object)sameWeb));
            Assert.Equal(web.GetHashCode(), sameWeb.GetHashCode());
            Assert.False(web.Equals(otherWeb));
            Assert.False(web.Equals((object)null));

            web.EnsureDefaultProperties();
            web.ListInfos.Add(new SxListInfo { DisplayName = "Documents", RootFolderUrl = "/sites/team/Shared Documents" });
            // Root folder lookup also ignores case, and a path with no matching list gives null.
            Assert.Equal("Documents", web.GetListOrLinkedListInfo("/sites/team/shared documents").DisplayName);
            Assert.Null(web.GetListOrLinkedListInfo("/sites/team/Lists/Tasks"));
        }

        [Fact]
        public void SearchResponseAndContentTypesAndAttachmentsAreRead()
        {
            // The response uses the Microsoft.Search namespaces, and results are read from the
            // Document elements under Response/Range/Results.
            SPSearchResultCollection results = new SPSearchResultCollection(SharePointXml.Load(
                "<ResponsePacket xmlns='urn:Microsoft.Search.Response'><Response><Status>SUCCESS</Status><Range><Results>" +
                "<Document relevance='812' xmlns='urn:Microsoft.Search.Response.Document'><Title>Offer</Title>" +
                "<Action><LinkUrl size='20480' fileExt='docx'>http://sharepoint.test/sites/team/Shared Documents/Offer.docx</LinkUrl></Action>" +
                "<Description>Offer for Contoso</Description><Date>2024-03-05T14:30:00</Date></Document>" +
                "</Results></Range></Response></ResponsePacket>"));

            Assert.Equal(SPSearchStatus.Success, results.Status);
            ISPSearchResult result = results.Single();
            Assert.Equal("Offer", result.Title);
            Assert.Equal("Offer for Contoso", result.Description);
            Assert.Equal("http://sharepoint.test/sites/team/Shared Documents/Offer.docx", result.Path);
            // Rank comes from the relevance attribute and Size from the LinkUrl's size attribute.
            Assert.Equal(812, result.Rank);
            Assert.Equal(20480, result.Size);
            Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0), result.Write);

            SPContentTypeCollection contentTypes = new SPContentTypeCollection(SharePointXml.Load(
                "<ContentTypes ContentTypeOrder='0x0101'><ContentType Name='Document' ID='0x010100AB' Scope='x'/>" +
                "<ContentType Name='Folder' ID='0x012000CD'/></ContentTypes>"));
            Assert.Equal(2, contentTypes.Count);
            // Document and folder content types are recognised by their ID prefixes 0x0101 and
            // 0x0120, the SharePoint base content type ids.
            Assert.True(contentTypes[0].IsDocumentContentType);
            Assert.True(contentTypes[1].IsFolderContentType);

            SPAttachmentCollection attachments = new SPAttachmentCollection(SharePointXml.Load(
                "<Attachments><Attachment>http://sharepoint.test/Lists/Tasks/Attachments/1/a.txt</Attachment></Attachments>"));
            Assert.Equal("http://sharepoint.test/Lists/Tasks/Attachments/1/a.txt", attachments.Single().Url);
        }

        /// <summary>
        /// Test double that supplies its own field for the schema entry named ID and nothing else.
        /// </summary>
        private sealed class IdFieldProvider : ISPFieldProvider
        {
            private readonly ISPField field;

            public IdFieldProvider(ISPField field)
            {
                this.field = field;
            }

            public ISPField CreateField(ISPList spList, XmlNode xmlField)
            {
                // Matching is on the Name attribute. InternalName is set here because the list
                // takes the returned field as it is.
                if (xmlField.Attributes["Name"].Value == "ID")
                {
                    this.field.InternalName = "ID";
                    return this.field;
                }

                // Returning null hands the field back to the built-in mapping.
                return null;
            }
        }
    }
}
