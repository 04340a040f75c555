using System.Net;
using System.Net.Sockets;

using SharePointStandIn;

namespace DALTETEC.GARSALIX.Tests.SharePoint
{
    /// <summary>
    /// Starts the SharePoint stand-in (stubs/SharePointServer) in-process on a free loopback port with a test's seed.
    /// </summary>
    internal static class SharePointStandInHost
    {
        /// <summary>The started server; dispose it to stop it. Its <c>Url</c> is the root web's URL.</summary>
        public static SharePointServer Start(string seedXml)
        {
            var server = SharePointServer.FromSeed(seedXml);
            // Port 0 yields a free loopback port. The probe stops so the server can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server.Start(port);
            return server;
        }
    }
}
