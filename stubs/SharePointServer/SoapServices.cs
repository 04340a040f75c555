// Stand-in for the SharePoint server: the SOAP services Lists.asmx, Views.asmx and sites.asmx.
using System;
using System.Linq;
using System.Xml.Linq;

namespace SharePointStandIn
{
    /// <summary>Answers the SOAP operations the project's proxies call, from the site.</summary>
    internal static partial class SoapServices
    {
        /// <summary>sites.asmx GetUpdatedFormDigestInformation: a fresh request digest.</summary>
        public static Reply GetUpdatedFormDigestInformation(SharePointServer server)
        {
            string digest = "0x" + Guid.NewGuid().ToString("N").ToUpperInvariant() + "," + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss") + " -0000";
            return Soap.Envelope("GetUpdatedFormDigestInformation",
                "<DigestValue>" + digest + "</DigestValue><TimeoutSeconds>1800</TimeoutSeconds><WebFullUrl>" + Soap.Escape(server.Url) + "</WebFullUrl><LibraryVersion>" + server.Site.ServerVersion + "</LibraryVersion>");
        }

        public static Reply Lists(SharePointServer server, WebModel web, string soapAction, string soap)
        {
            return Soap.Fault("Not implemented: " + soapAction, "0x80004001");
        }

        public static Reply Views(SharePointServer server, WebModel web, string soapAction, string soap)
        {
            return Soap.Fault("Not implemented: " + soapAction, "0x80004001");
        }
    }
}
