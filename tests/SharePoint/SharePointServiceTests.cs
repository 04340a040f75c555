/*
 * Composes the add-in's services the way the add-in loads them and checks what the container hands
 * out. Compose builds a container from the Infrastructure and SharePoint assemblies' composition
 * providers, makes it the global ServiceLocator and runs configuration. Each test calls it first,
 * so every test replaces the locator that an earlier test set. The tests check that the list
 * service is shared, how the navigation service is wired, the .asmx URL each web service proxy
 * gets, and that authentication shares one cookie container per host. SharePointServer is a local
 * HttpListener that answers the authentication requests and counts the CSOM calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Composition.Containers;
using DALTETEC.GARSALIX.Infrastructure.Composition.Providers;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.SharePoint;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Services;
using DALTETEC.GARSALIX.SharePoint.Sx;
using DALTETEC.GARSALIX.SharePoint.WebServices;
using DALTETEC.GARSALIX.SharePoint.WebServices.Lists;
using DALTETEC.GARSALIX.SharePoint.WebServices.Search;
using DALTETEC.GARSALIX.SharePoint.WebServices.Views;
using Xunit;

namespace DALTETEC.GARSALIX.Tests.SharePoint
{
    /// <summary>
    /// The SharePoint part's services as the add-in composes them: the Infrastructure and SharePoint composition providers
    /// (what Addin.LoadAsyncExecute gathers from its folder), the container as service locator, the configuration run.
    /// </summary>
    public class SharePointServiceTests
    {
        private static CompositionContainer Compose()
        {
            var container = new CompositionContainer();
            // The provider closes over this container, so ServiceLocator.Current resolves from
            // whichever container was composed last.
            ServiceLocator.SetLocatorProvider(() => container);
            // Registering the container as IServiceLocator lets composed services take the locator
            // as a dependency.
            container.RegisterInstance(typeof(IServiceLocator), container);
            container.SetCompositionProviders(new[]
            {
                new ComposableAssemblyProvider(typeof(IConfigurationService).Assembly.Location).GetCompositionProvider(),
                new ComposableAssemblyProvider(typeof(SPListService).Assembly.Location).GetCompositionProvider(),
            });
            // Configuration runs only after the providers are set, because the configuration
            // service itself comes from them.
            container.GetInstance<IConfigurationService>().Run();
            return container;
        }

        [Fact]
        public void Container_resolves_list_and_navigation_services_with_their_chain()
        {
            var container = Compose();

            var listService = ServiceLocator.Current.GetInstance<ISPListService>();
            Assert.IsType<SPListService>(listService);
            // Getting the same instance through both routes shows that the list service is shared
            // rather than created for each request.
            Assert.Same(listService, container.GetInstance<ISPListService>());

            var navigationService = Assert.IsType<SPNavigationService>(ServiceLocator.Current.GetInstance<ISPNavigationService>());
            Assert.IsType<WebServiceLocator>(navigationService.WebServiceLocator);
            Assert.Same(container.GetInstance<IWebServiceLocator>(), navigationService.WebServiceLocator);
            Assert.Same(container.GetInstance<SxDataService>(), navigationService.DataService);
            Assert.Same(container.GetInstance<SPNavigationListFolderService>(), navigationService.SPNavigationListFolderService);
        }

        [Fact]
        public void Web_service_locator_points_each_proxy_at_the_service_of_its_web()
        {
            Compose();
            var locator = ServiceLocator.Current.GetInstance<IWebServiceLocator>();
            var web = new WebServiceContract("https://host/sites/a");

            // Each proxy URL is the web URL plus "/_vti_bin/" and the service's .asmx name. The
            // third argument is false here, unlike in the authentication test, and no server
            // listens at this host.
            Assert.Equal("https://host/sites/a/_vti_bin/Lists.asmx", locator.GetService<Lists>(web, CancellationToken.None, false, false).Url);
            Assert.Equal("https://host/sites/a/_vti_bin/Views.asmx", locator.GetService<Views>(web, CancellationToken.None, false, false).Url);
            Assert.Equal("https://host/sites/a/_vti_bin/Search.asmx", locator.GetService<QueryService>(web, CancellationToken.None, false, false).Url);
        }

        [Fact]
        public void Authentication_keeps_one_token_per_host()
        {
            Compose();
            var locator = ServiceLocator.Current.GetInstance<IWebServiceLocator>();

            using (var server = new SharePointServer())
            {
                // Two webs of one host share the token; another host gets its own. Each token is checked once (CSOM).
                var siteA = locator.GetService<Lists>(new WebServiceContract(server.Url("localhost", "/sites/a")), CancellationToken.None, true, false);
                var siteB = locator.GetService<Lists>(new WebServiceContract(server.Url("localhost", "/sites/b")), CancellationToken.None, true, false);
                var otherHost = locator.GetService<Lists>(new WebServiceContract(server.Url("127.0.0.1", "/sites/a")), CancellationToken.None, true, false);

                Assert.Same(siteA.CookieContainer, siteB.CookieContainer);
                Assert.NotSame(siteA.CookieContainer, otherHost.CookieContainer);
                // Two CSOM queries are expected: one for localhost, shared by both sites, and one
                // for 127.0.0.1.
                Assert.Equal(2, server.ProcessQueryCount);
            }
        }

        /// <summary>
        /// A local HTTP endpoint answering what the authentication check asks: the OPTIONS probes (plain 200) and the
        /// CSOM query for the web id and the current user's login name.
        /// </summary>
        private sealed class SharePointServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            private readonly int port;
            private int processQueryCount;

            public SharePointServer()
            {
                // Binding to port 0 makes the OS pick a free port; the probe is then stopped so
                // the HttpListener can take that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();

                // Both prefixes are needed because the test reaches the listener under two host
                // names.
                listener.Prefixes.Add("http://localhost:" + port + "/");
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                // Only one request is awaited at a time; OnRequest starts the next wait before it
                // answers the current request.
                listener.BeginGetContext(OnRequest, null);
            }

            public int ProcessQueryCount
            {
                get { return processQueryCount; }
            }

            public string Url(string host, string path)
            {
                return "http://" + host + ":" + port + path;
            }

            public void Dispose()
            {
                // Closing the listener makes the pending EndGetContext throw, which OnRequest
                // catches before returning.
                listener.Close();
            }

            private void OnRequest(IAsyncResult result)
            {
                HttpListenerContext context;
                try
                {
                    // Starting the next wait right after EndGetContext lets another request be
                    // accepted while this one is being answered.
                    context = listener.EndGetContext(result);
                    listener.BeginGetContext(OnRequest, null);
                }
                catch (Exception)
                {
                    return;
                }

                var response = context.Response;
                // Every response, including the OPTIONS probes, carries a SharePoint version
                // header.
                response.AddHeader("MicrosoftSharePointTeamServices", "15.0.0.4569");
                var body = string.Empty;

                // Only ProcessQuery gets a body. OPTIONS gets an empty 200 response and anything
                // else gets a 404.
                if (context.Request.Url.AbsolutePath.EndsWith("/_vti_bin/client.svc/ProcessQuery", StringComparison.OrdinalIgnoreCase))
                {
                    Interlocked.Increment(ref processQueryCount);
                    var request = XDocument.Load(context.Request.InputStream);
                    // The CSOM answer is a JSON array: a header object first, then each query's id
                    // followed by its result.
                    var answer = new StringBuilder("[{\"SchemaVersion\":\"15.0.0.0\",\"LibraryVersion\":\"15.0.4569.1000\",\"ErrorInfo\":null}");
                    // Each Query element with an ObjectPathId gets the same web id and login name,
                    // whatever it asked for.
                    foreach (var query in request.Descendants().Where(e => e.Name.LocalName == "Query" && e.Attribute("ObjectPathId") != null))
                    {
                        answer.Append(',').Append(query.Attribute("Id").Value)
                            .Append(",{\"Id\":\"\\/Guid(6e0b3f4a-1d2c-4b5a-9c8d-7e6f5a4b3c2d)\\/\",\"LoginName\":\"i:0#.w|contoso\\\\alice\"}");
                    }
                    body = answer.Append(']').ToString();
                    response.ContentType = "application/json";
                }
                else if (context.Request.HttpMethod != "OPTIONS")
                {
                    response.StatusCode = 404;
                }

                // The content length is set before writing the body; for the empty OPTIONS and 404
                // responses it is zero.
                var data = Encoding.UTF8.GetBytes(body);
                response.ContentLength64 = data.Length;
                response.OutputStream.Write(data, 0, data.Length);
                response.Close();
            }
        }
    }
}
