/*
 * Holds XML shaped like the Lists.asmx and Views.asmx replies for one document library, plus
 * helpers that parse it and build a library object from it. Load turns any of the constants into
 * its root element. LibraryNavigation describes the same library that GetList describes: its
 * InternalName equals the list's ID attribute and its Url equals RootFolder. LoadLibrary joins the
 * two into an SPList. GetView embeds GetViewQuery verbatim, so the view's Query element and the
 * standalone query are always the same text.
 */
using System.Xml;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePoint.WebServices;

namespace DALTETEC.GARSALIX.Tests.SharePoint
{
    /// <summary>
    /// Schema and data XML as SharePoint's Lists.asmx and Views.asmx return them, for a document library.
    /// </summary>
    internal static class SharePointXml
    {
        /// <summary>
        /// Root web URL given to the WebServiceContract in LibraryNavigation; the paths inside
        /// GetList and GetView are server-relative under this web's path.
        /// </summary>
        public const string WebUrl = "http://sharepoint.test/sites/team";

        /// <summary>
        /// A document library schema (BaseType 1, ServerTemplate 101) in the SharePoint SOAP
        /// namespace. Its fields span read-only system fields, single-value and Mult='TRUE'
        /// multi-value lookup, user and taxonomy fields, a Note, and a Currency with LCID and
        /// Decimals. FileLeafRef and LinkFilename share the DisplayName 'Name', so matching fields
        /// by display name finds two. ItemCount 2 agrees with the two rows in GetListItems.
        /// </summary>
        public const string GetList =
            "<List xmlns='http://schemas.microsoft.com/sharepoint/soap/' ID='{6E0B3F4A-1D2C-4B5A-9C8D-7E6F5A4B3C2D}' Title='Documents'" +
            " DefaultViewUrl='/sites/team/Shared Documents/Forms/AllItems.aspx' DocTemplateUrl='/sites/team/Shared Documents/Forms/template.dotx'" +
            " ImageUrl='/_layouts/15/images/itdl.png' BaseType='1' ServerTemplate='101' RootFolder='/sites/team/Shared Documents'" +
            " WebFullUrl='/sites/team' EnableAttachments='False' EnableMinorVersion='True' RequireCheckout='False' EnableFolderCreation='False' ItemCount='2'>" +
            "<Fields>" +
            "<Field ID='{1d22ea11-1e32-424e-89ab-9fedbadb6ce1}' Type='Counter' DisplayName='ID' Name='ID' StaticName='ID' ReadOnly='TRUE'/>" +
            "<Field ID='{fa564e0f-0c70-4ab9-b863-0177e6ddd247}' Type='Text' DisplayName='Title' Name='Title' Required='FALSE'/>" +
            "<Field ID='{8553196d-ec8d-4564-9861-3dbe931050c8}' Type='File' DisplayName='Name' Name='FileLeafRef' Required='TRUE'/>" +
            "<Field ID='{94f89715-e097-4e8b-ba79-ea02aa8b7adb}' Type='Lookup' DisplayName='URL Path' Name='FileRef' ReadOnly='TRUE' List='Docs'/>" +
            "<Field ID='{5cc6dc79-3710-4374-b433-61cb4a686c12}' Type='Computed' DisplayName='Name' Name='LinkFilename' ReadOnly='TRUE'/>" +
            "<Field ID='{28cf69c5-fa48-462a-b5cd-27b6f9d2bd5f}' Type='DateTime' DisplayName='Modified' Name='Modified' Format='DateTime'/>" +
            "<Field ID='{d31655d1-1d5b-4511-95a1-7a09e9b75bf2}' Type='User' DisplayName='Modified By' Name='Editor'/>" +
            "<Field ID='{0c5e0085-eb30-494b-9cdd-ece1d3c649a2}' Type='Choice' DisplayName='Category' Name='Category'/>" +
            "<Field ID='{a1b2c3d4-0000-4000-8000-000000000001}' Type='LookupMulti' DisplayName='Customers' Name='Customers' Mult='TRUE' List='{A0A0A0A0-1111-2222-3333-444444444444}'/>" +
            "<Field ID='{a1b2c3d4-0000-4000-8000-000000000002}' Type='UserMulti' DisplayName='Reviewers' Name='Reviewers' Mult='TRUE'/>" +
            "<Field ID='{a1b2c3d4-0000-4000-8000-000000000003}' Type='TaxonomyFieldTypeMulti' DisplayName='Topics' Name='Topics' Mult='TRUE' List='{B0B0B0B0-1111-2222-3333-444444444444}'/>" +
            "<Field ID='{a1b2c3d4-0000-4000-8000-000000000004}' Type='Note' DisplayName='Notes' Name='Notes'/>" +
            "<Field ID='{a1b2c3d4-0000-4000-8000-000000000005}' Type='Currency' DisplayName='Price' Name='Price' LCID='1033' Decimals='2'/>" +
            "</Fields>" +
            "<RegionalSettings><Language>1033</Language><Locale>1033</Locale><AdvanceHijri>0</AdvanceHijri><CalendarType>1</CalendarType>" +
            "<Time24>False</Time24><TimeZone>300</TimeZone><SortOrder>2070</SortOrder><Presence>True</Presence></RegionalSettings>" +
            "<ServerSettings><ServerVersion>15.0.4569.1000</ServerVersion><RecycleBinEnabled>True</RecycleBinEnabled><ServerRelativeUrl>/sites/team</ServerRelativeUrl></ServerSettings>" +
            "</List>";

        /// <summary>
        /// CAML query with a collapsed GroupBy on Category, a descending OrderBy on FileLeafRef,
        /// and a Where that ANDs an Eq on Category with a Geq on Modified. The DateTime value in
        /// the Geq is the &lt;Today /&gt; element rather than a literal.
        /// </summary>
        public const string GetViewQuery =
            "<Query>" +
            "<GroupBy Collapse='TRUE' GroupLimit='30'><FieldRef Name='Category' Ascending='TRUE'/></GroupBy>" +
            "<OrderBy><FieldRef Name='FileLeafRef' Ascending='FALSE'/></OrderBy>" +
            "<Where><And><Eq><FieldRef Name='Category'/><Value Type='Text'>Offers</Value></Eq>" +
            "<Geq><FieldRef Name='Modified'/><Value Type='DateTime'><Today /></Value></Geq></And></Where>" +
            "</Query>";

        /// <summary>
        /// Default view whose ViewFields name three internal names, all defined in GetList's
        /// Fields. Its paged RowLimit of 30 equals the GroupBy's GroupLimit.
        /// </summary>
        public const string GetView =
            "<View Name='{D1B2C3A4-5E6F-4A1B-8C2D-3E4F5A6B7C8D}' DefaultView='TRUE' DisplayName='All Documents' Url='/sites/team/Shared Documents/Forms/AllItems.aspx'>" +
            GetViewQuery +
            "<ViewFields><FieldRef Name='LinkFilename'/><FieldRef Name='Modified'/><FieldRef Name='Editor'/></ViewFields>" +
            "<RowLimit Paged='TRUE'>30</RowLimit>" +
            "<ViewStyle ID='17'/>" +
            "</View>";

        /// <summary>
        /// Rowset reply using the s, rs and z namespaces, with each column as an ows_ attribute.
        /// Lookup-style values are "id;#value": ows_FileLeafRef '1;#Offer.docx' gives id 1 and
        /// value Offer.docx. Multi-values repeat the pairs, so ows_Customers yields ids 3 and 5,
        /// and each ows_Topics value also carries a term GUID after '|'. FSObjType 0 marks a file
        /// and 1 a folder. The second row leaves most columns out. The paging token reads
        /// Paged=TRUE&amp;p_ID=2 once the &amp;amp; is parsed.
        /// </summary>
        public const string GetListItems =
            "<listitems xmlns:s='uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882' xmlns:rs='urn:schemas-microsoft-com:rowset' xmlns:z='#RowsetSchema' xmlns='http://schemas.microsoft.com/sharepoint/soap/'>" +
            "<rs:data ItemCount='2' ListItemCollectionPositionNext='Paged=TRUE&amp;p_ID=2'>" +
            "<z:row ows_ID='1' ows_FSObjType='1;#0' ows_FileRef='1;#sites/team/Shared Documents/Offer.docx' ows_FileLeafRef='1;#Offer.docx'" +
            " ows_LinkFilename='Offer.docx' ows_Modified='2024-03-05 14:30:00' ows_Editor='7;#Jane Doe' ows_Category='Offers'" +
            " ows_CheckoutUser='7;#Jane Doe' ows_DocIcon='docx' ows_FileSizeDisplay='20480'" +
            " ows_Customers='3;#Contoso;#5;#Fabrikam' ows_Reviewers='7;#Jane Doe;#8;#John Roe'" +
            " ows_Topics='11;#Sales|0d9a7c1e-0000-4000-8000-000000000001;#12;#Legal|0d9a7c1e-0000-4000-8000-000000000002' ows_Price='1234.5'/>" +
            "<z:row ows_ID='2' ows_FSObjType='2;#1' ows_FileRef='2;#sites/team/Shared Documents/Archive' ows_FileLeafRef='2;#Archive' ows_LinkFilename='Archive'/>" +
            "</rs:data></listitems>";

        /// <summary>
        /// Parses the XML and returns its root element; malformed input makes LoadXml throw an
        /// XmlException. The owning XmlDocument stays reachable through the element's
        /// OwnerDocument.
        /// </summary>
        public static XmlElement Load(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document.DocumentElement;
        }

        public static SPNavigationElement LibraryNavigation()
        {
            return new SPNavigationElement
            {
                Type = SPNavigationElementType.List,
                InternalName = "{6E0B3F4A-1D2C-4B5A-9C8D-7E6F5A4B3C2D}",
                Url = "/sites/team/Shared Documents",
                WebServiceContract = new WebServiceContract(WebUrl)
            };
        }

        /// <summary>
        /// Builds a new SPList from a new navigation element, null as its second argument, and a
        /// freshly parsed GetList. Each call therefore parses the schema again and shares nothing
        /// with earlier calls.
        /// </summary>
        public static ISPList LoadLibrary()
        {
            return new SPList(LibraryNavigation(), null, Load(GetList));
        }
    }
}
