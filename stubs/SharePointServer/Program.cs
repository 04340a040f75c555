// Stand-in for the SharePoint server: the console entry point, `SharePointServer <port> <seed.xml>`.
using System;
using System.IO;

namespace SharePointStandIn
{
    /// <summary>Starts the stand-in on 127.0.0.1 at the port given, with the site of the seed file, until Enter is pressed.</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 2 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: SharePointServer <port> <seed.xml>");
                return 2;
            }

            using (SharePointServer server = SharePointServer.FromSeed(File.ReadAllText(args[1])))
            {
                server.Start(port);
                Console.WriteLine("SharePoint stand-in: " + server.Url + "/ (press Enter to stop)");
                Console.ReadLine();
            }

            return 0;
        }
    }
}
