// Stand-in for the SharePoint server: client.svc/ProcessQuery in the CSOM stand-in's request format (XML in, JSON out).
namespace SharePointStandIn
{
    /// <summary>Runs the actions of a ProcessQuery request against the site and answers their results as JSON.</summary>
    internal static class ClientService
    {
        public static Reply ProcessQuery(SharePointServer server, WebModel web, string requestXml)
        {
            return new Reply(501, "text/plain", "501 NOT IMPLEMENTED");
        }
    }
}
