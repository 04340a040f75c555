// Stand-in for the SharePoint server: an HttpListener on 127.0.0.1 that answers the project's requests from the
// in-memory site (OPTIONS probes, forms login, SOAP services, client.svc/ProcessQuery, search, file GET/PUT).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace SharePointStandIn
{
    /// <summary>One site collection served over HTTP on the loopback address.</summary>
    public class SharePointServer : IDisposable
    {
        private const string FedAuthCookie = "FedAuth";

        private readonly HashSet<string> sessions = new HashSet<string>();
        private readonly object syncLock = new object();
        private HttpListener listener;

        public SharePointServer(SiteModel site)
        {
            this.Site = site;
        }

        /// <summary>The site served; tests may read its state.</summary>
        public SiteModel Site { get; private set; }

        /// <summary>The root web's URL (http://127.0.0.1:port, no trailing slash).</summary>
        public string Url { get; private set; }

        /// <summary>Base address, http://127.0.0.1:port.</summary>
        internal string Host { get; private set; }

        public static SharePointServer FromSeed(string seedXml)
        {
            return new SharePointServer(SiteSeed.Load(seedXml));
        }

        /// <summary>Listens on http://127.0.0.1:port/.</summary>
        public void Start(int port)
        {
            this.Host = "http://127.0.0.1:" + port;
            this.Url = this.Host + this.Site.RootWeb.ServerRelativeUrl.TrimEnd('/');
            this.listener = new HttpListener();
            this.listener.Prefixes.Add(this.Host + "/");
            this.listener.Start();
            this.listener.BeginGetContext(this.OnRequest, null);
        }

        public void Dispose()
        {
            if (this.listener != null)
            {
                this.listener.Close();
                this.listener = null;
            }
        }

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = this.listener.EndGetContext(result);
                this.listener.BeginGetContext(this.OnRequest, null);
            }
            catch (Exception)
            {
                return;
            }

            ThreadPool.QueueUserWorkItem(state => this.Answer(context));
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                response.AddHeader("MicrosoftSharePointTeamServices", this.Site.ServerVersion);
                Reply reply;
                lock (this.syncLock)
                {
                    reply = this.Handle(context.Request);
                }

                response.StatusCode = reply.Status;
                foreach (KeyValuePair<string, string> header in reply.Headers)
                {
                    response.AddHeader(header.Key, header.Value);
                }

                if (reply.ContentType != null)
                {
                    response.ContentType = reply.ContentType;
                }

                byte[] body = reply.Body ?? new byte[0];
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try
                {
                    response.StatusCode = 500;
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                try
                {
                    response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        private Reply Handle(HttpListenerRequest request)
        {
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
            string lower = path.ToLowerInvariant();
            byte[] body = ReadBody(request);

            if (request.HttpMethod == "OPTIONS")
            {
                Reply options = new Reply(200, null, (byte[])null);
                this.AddFormsHeaders(options);
                return options;
            }

            if (lower.EndsWith("/_vti_bin/authentication.asmx"))
            {
                return this.Login(Encoding.UTF8.GetString(body));
            }

            if (!this.IsSignedIn(request))
            {
                Reply refused = new Reply(403, "text/plain", "403 FORBIDDEN");
                this.AddFormsHeaders(refused);
                return refused;
            }

            WebModel web = this.Site.FindWeb(path);
            int vtiBin = lower.IndexOf("/_vti_bin/", StringComparison.Ordinal);
            if (vtiBin > -1)
            {
                web = this.Site.FindWeb(path.Substring(0, vtiBin)) ?? this.Site.RootWeb;
                string service = lower.Substring(vtiBin + "/_vti_bin/".Length);
                string text = Encoding.UTF8.GetString(body);
                switch (service)
                {
                    case "sites.asmx":
                        return SoapServices.GetUpdatedFormDigestInformation(this);
                    case "lists.asmx":
                        return SoapServices.Lists(this, web, request.Headers["SOAPAction"], text);
                    case "views.asmx":
                        return SoapServices.Views(this, web, request.Headers["SOAPAction"], text);
                    case "client.svc/processquery":
                        return ClientService.ProcessQuery(this, web, text);
                }

                return new Reply(404, "text/plain", "404 NOT FOUND");
            }

            if (lower.EndsWith("/_api/search/query"))
            {
                return SearchService.Query(this, web ?? this.Site.RootWeb, request.Url.Query);
            }

            if (request.HttpMethod == "PUT")
            {
                return Files.Put(this, path, body);
            }

            if (request.HttpMethod == "GET" || request.HttpMethod == "HEAD")
            {
                return Files.Get(this, path);
            }

            return new Reply(405, "text/plain", "405 METHOD NOT ALLOWED");
        }

        /// <summary>On a forms site: where the browser would sign in (the headers the browser sign-in looks for).</summary>
        private void AddFormsHeaders(Reply reply)
        {
            if (this.Site.Authentication == SiteAuthentication.Forms)
            {
                reply.Headers["X-Forms_Based_Auth_Required"] = this.Host + "/_login/default.aspx?ReturnUrl=/_layouts/15/Error.aspx&Source=%2F";
                reply.Headers["X-Forms_Based_Auth_Return_Url"] = this.Host + "/_layouts/15/Error.aspx";
            }
        }

        private bool IsSignedIn(HttpListenerRequest request)
        {
            if (this.Site.Authentication != SiteAuthentication.Forms)
            {
                return true;
            }

            Cookie cookie = request.Cookies[FedAuthCookie];
            return cookie != null && this.sessions.Contains(cookie.Value);
        }

        /// <summary>authentication.asmx Login: NoError and a FedAuth cookie for the seed's forms user and password.</summary>
        private Reply Login(string soap)
        {
            string user = Soap.Parameter(soap, "username");
            string password = Soap.Parameter(soap, "password");
            bool ok = this.Site.Authentication == SiteAuthentication.Forms && user == this.Site.FormsUser && password == this.Site.FormsPassword;
            string result = "<LoginResult><CookieName>" + FedAuthCookie + "</CookieName><ErrorCode>" + (ok ? "NoError" : "PasswordNotMatch") + "</ErrorCode><TimeoutSeconds>1800</TimeoutSeconds></LoginResult>";
            Reply reply = Soap.Envelope("Login", result);
            if (ok)
            {
                string session = Guid.NewGuid().ToString("N");
                this.sessions.Add(session);
                reply.Headers["Set-Cookie"] = FedAuthCookie + "=" + session + "; path=/";
            }

            return reply;
        }

        private static byte[] ReadBody(HttpListenerRequest request)
        {
            using (MemoryStream buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }
    }

    /// <summary>An answer: status, headers, content type and body.</summary>
    internal sealed class Reply
    {
        public Reply(int status, string contentType, byte[] body)
        {
            this.Status = status;
            this.ContentType = contentType;
            this.Body = body;
            this.Headers = new Dictionary<string, string>();
        }

        public Reply(int status, string contentType, string body)
            : this(status, contentType, Encoding.UTF8.GetBytes(body))
        {
        }

        public int Status { get; private set; }

        public string ContentType { get; private set; }

        public byte[] Body { get; private set; }

        public Dictionary<string, string> Headers { get; private set; }
    }
}
