/*
 * Checks two list field types against the field schema from SharePointXml.GetList. A note field
 * turns an HTML value into a single-line and a multi-line display value. The link filename field
 * drops the extension for files but not for folders. FieldXml picks a field's schema element by
 * its Name attribute, and each test builds the field from that element and the library loaded by
 * SharePointXml.LoadLibrary.
 */
using System.Linq;
using System.Xml;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePointExplorer.List.Fields;
using DALTETEC.GARSALIX.Tests.SharePoint;
using Xunit;

namespace DALTETEC.GARSALIX.Tests.Explorer
{
    public class ListFieldTests
    {
        private static XmlNode FieldXml(string name)
        {
            XmlElement list = SharePointXml.Load(SharePointXml.GetList);
            // Single throws when no Field element, or more than one, has this Name, so a schema
            // mismatch fails here rather than at an assertion.
            return list.GetElementsByTagName("Field").Cast<XmlNode>().Single(f => f.Attributes["Name"].Value == name);
        }

        [Fact]
        public void NoteCellShowsTheFirstNonEmptyLineOfTheText()
        {
            ISPList list = SharePointXml.LoadLibrary();
            var notes = new NoteField(list, FieldXml("Notes"));

            // The leading non-breaking space and break make an empty first line, so the
            // single-line text must skip it and trim the spaces around the next line.
            var value = (NoteFieldDisplayValue)notes.GetDisplayValue(list, null, null, "<div>&#160;<br />  First line <br />Second line</div>");

            Assert.Equal("First line", value.SingleLineText);
            Assert.Contains("Second line", value.MultiLineText);
            Assert.False(notes.Sortable);
            Assert.False(notes.IsRecipientsField);
        }

        [Fact]
        public void LinkFilenameCellHidesTheExtensionOfFilesOnly()
        {
            ISPList list = SharePointXml.LoadLibrary();
            var linkFilename = new LinkFilenameField(list, FieldXml("LinkFilename"));
            var items = new SPItemCollection(list, null, list.Fields, SharePointXml.Load(SharePointXml.GetListItems));

            // Single also asserts that the parsed GetListItems data holds exactly one file and
            // exactly one folder.
            ISPItem file = items.Single(i => !i.IsFolder);
            ISPItem folder = items.Single(i => i.IsFolder);

            Assert.Equal("Offer", linkFilename.GetDisplayValue(list, null, file, file["LinkFilename"]));
            Assert.Equal("Archive", linkFilename.GetDisplayValue(list, null, folder, folder["LinkFilename"]));
        }
    }
}
