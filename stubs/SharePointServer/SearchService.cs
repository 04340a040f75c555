// Stand-in for the SharePoint server: /_api/search/query (Atom/OData XML) for keyword search.
namespace SharePointStandIn
{
    /// <summary>Keyword search over the documents and items of the site.</summary>
    internal static class SearchService
    {
        public static Reply Query(SharePointServer server, WebModel web, string query)
        {
            return new Reply(501, "text/plain", "501 NOT IMPLEMENTED");
        }
    }
}
