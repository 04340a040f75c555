// Stand-in for Microsoft.SharePoint.Client.ClientRuntimeContext / ClientContext (CSOM runtime, not served here).
// Load(...) records the properties wanted; ExecuteQuery() sends the recorded actions as one XML request to
// {Url}/_vti_bin/client.svc/ProcessQuery and fills the client objects from the JSON answer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml;

namespace Microsoft.SharePoint.Client
{
    /// <summary>How the context authenticates against the site.</summary>
    public enum ClientAuthenticationMode
    {
        Default = 0,
        FormsAuthentication = 1,
        Anonymous = 2
    }

    /// <summary>User name and password for forms authentication (sent to /_vti_bin/authentication.asmx).</summary>
    public class FormsAuthenticationLoginInfo
    {
        public FormsAuthenticationLoginInfo(string loginName, string password)
        {
            this.LoginName = loginName;
            this.Password = password;
        }

        public string LoginName { get; set; }

        public string Password { get; set; }
    }

    /// <summary>The request digest of a site and when it expires.</summary>
    public class FormDigestInfo
    {
        public string DigestValue { get; set; }

        public DateTime Expiration { get; set; }
    }

    /// <summary>Carries the HTTP request that is about to be sent.</summary>
    public class WebRequestExecutor
    {
        internal WebRequestExecutor(HttpWebRequest webRequest)
        {
            this.WebRequest = webRequest;
        }

        public HttpWebRequest WebRequest { get; private set; }
    }

    public class WebRequestEventArgs : EventArgs
    {
        public WebRequestEventArgs(WebRequestExecutor webRequestExecutor)
        {
            this.WebRequestExecutor = webRequestExecutor;
        }

        public WebRequestExecutor WebRequestExecutor { get; private set; }
    }

    /// <summary>An error reported by the server for a request.</summary>
    public class ServerException : Exception
    {
        public ServerException(string message, string serverErrorTypeName, int serverErrorCode)
            : base(message)
        {
            this.ServerErrorTypeName = serverErrorTypeName;
            this.ServerErrorCode = serverErrorCode;
        }

        public string ServerErrorTypeName { get; private set; }

        public int ServerErrorCode { get; private set; }
    }

    /// <summary>A property was read before it was loaded.</summary>
    public class PropertyOrFieldNotInitializedException : InvalidOperationException
    {
        public PropertyOrFieldNotInitializedException(string name)
            : base("The property or field '" + name + "' has not been initialized. It has not been requested or the request has not been executed.")
        {
        }
    }

    /// <summary>A collection was enumerated before it was loaded.</summary>
    public class CollectionNotInitializedException : InvalidOperationException
    {
        public CollectionNotInitializedException()
            : base("The collection has not been initialized. It has not been requested or the request has not been executed.")
        {
        }
    }

    public class ClientRuntimeContext : IDisposable
    {
        internal const string ClientQueryNamespace = "http://schemas.microsoft.com/sharepoint/clientquery/2009";

        private FormDigestInfo m_formDigestInfo;
        private int nextId;
        private readonly List<ClientAction> pendingActions = new List<ClientAction>();
        private bool formsLoginDone;

        public ClientRuntimeContext(string webFullUrl)
        {
            if (webFullUrl == null)
            {
                throw new ArgumentNullException("webFullUrl");
            }

            this.Url = webFullUrl.TrimEnd('/');
            this.RequestTimeout = 180000;
        }

        public event EventHandler<WebRequestEventArgs> ExecutingWebRequest;

        public string Url { get; private set; }

        public Version ServerVersion { get; private set; }

        public ICredentials Credentials { get; set; }

        public ClientAuthenticationMode AuthenticationMode { get; set; }

        public FormsAuthenticationLoginInfo FormsAuthenticationLoginInfo { get; set; }

        public bool FormDigestHandlingEnabled { get; set; }

        public int RequestTimeout { get; set; }

        /// <summary>Asks for the given properties of a client object (all scalar properties when none are given).</summary>
        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            if (clientObject == null)
            {
                throw new ArgumentNullException("clientObject");
            }

            ClientQuery query = new ClientQuery();

            if (retrievals == null || retrievals.Length == 0)
            {
                query.SelectAllProperties = true;
                if (clientObject is ClientObjectCollection)
                {
                    query.ChildItemQuery = new ClientQuery { SelectAllProperties = true };
                }
            }
            else
            {
                foreach (Expression<Func<T, object>> retrieval in retrievals)
                {
                    ClientQuery.Parse(retrieval.Body, retrieval.Parameters[0], query);
                }
            }

            this.AddAction(new QueryAction(clientObject, query));
        }

        /// <summary>Sends all recorded actions to the site and fills the objects from the answer.</summary>
        public virtual void ExecuteQuery()
        {
            if (this.pendingActions.Count == 0)
            {
                return;
            }

            List<ClientAction> actions = new List<ClientAction>(this.pendingActions);
            this.pendingActions.Clear();

            this.EnsureFormsLogin();
            this.EnsureFormDigest();

            string requestXml = BuildRequestXml(actions);
            string responseText = this.Post(this.Url + "/_vti_bin/client.svc/ProcessQuery", "text/xml", null, requestXml);

            this.ProcessResponse(actions, responseText);
        }

        /// <summary>Raises <see cref="ExecutingWebRequest"/> for a request about to be sent.</summary>
        protected virtual void OnExecutingWebRequest(WebRequestEventArgs args)
        {
            EventHandler<WebRequestEventArgs> handler = this.ExecutingWebRequest;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            this.pendingActions.Clear();
        }

        internal int NextId()
        {
            return ++this.nextId;
        }

        internal void AddAction(ClientAction action)
        {
            action.Id = this.NextId();
            this.pendingActions.Add(action);
        }

        /// <summary>Sends one request directly (outside the batch) and returns the value of its single action.</summary>
        internal object ExecuteDirect(ClientAction action)
        {
            action.Id = this.NextId();
            List<ClientAction> actions = new List<ClientAction> { action };
            this.EnsureFormsLogin();
            string responseText = this.Post(this.Url + "/_vti_bin/client.svc/ProcessQuery", "text/xml", null, BuildRequestXml(actions));
            object result = null;
            this.ProcessResponse(actions, responseText, value => result = value);
            return result;
        }

        #region Request building

        private static string BuildRequestXml(List<ClientAction> actions)
        {
            Dictionary<int, ObjectPath> paths = new Dictionary<int, ObjectPath>();
            foreach (ClientAction action in actions)
            {
                action.CollectPaths(paths);
            }

            StringBuilder builder = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings { OmitXmlDeclaration = true, Encoding = Encoding.UTF8 };
            using (XmlWriter writer = XmlWriter.Create(builder, settings))
            {
                writer.WriteStartElement("Request", ClientQueryNamespace);
                // Unlike CSOM, which sends the context's ApplicationName property (".NET Library"
                // by default), this stub always writes fixed schema, library and application
                // names.
                writer.WriteAttributeString("SchemaVersion", "15.0.0.0");
                writer.WriteAttributeString("LibraryVersion", "15.0.0.0");
                writer.WriteAttributeString("ApplicationName", "DALTETEC.GARSALIX");

                writer.WriteStartElement("Actions", ClientQueryNamespace);
                foreach (ClientAction action in actions)
                {
                    action.WriteTo(writer);
                }
                writer.WriteEndElement();

                writer.WriteStartElement("ObjectPaths", ClientQueryNamespace);
                List<int> ids = new List<int>(paths.Keys);
                ids.Sort();
                foreach (int id in ids)
                {
                    paths[id].WriteTo(writer);
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
            }

            return builder.ToString();
        }

        #endregion

        #region Response processing

        private void ProcessResponse(List<ClientAction> actions, string responseText, Action<object> directResult = null)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue, RecursionLimit = 1000 };
            ArrayList response = serializer.DeserializeObject(responseText) as ArrayList;
            if (response == null)
            {
                object[] asArray = serializer.DeserializeObject(responseText) as object[];
                if (asArray == null)
                {
                    throw new InvalidOperationException("The server answered with an unexpected response.");
                }
                response = new ArrayList(asArray);
            }

            if (response.Count == 0)
            {
                throw new InvalidOperationException("The server answered with an empty response.");
            }

            Dictionary<string, object> header = response[0] as Dictionary<string, object>;
            if (header != null)
            {
                object libraryVersion;
                Version version;
                if (header.TryGetValue("LibraryVersion", out libraryVersion) && libraryVersion != null && Version.TryParse(libraryVersion.ToString(), out version))
                {
                    this.ServerVersion = version;
                }

                object errorInfo;
                if (header.TryGetValue("ErrorInfo", out errorInfo) && errorInfo is Dictionary<string, object>)
                {
                    Dictionary<string, object> error = (Dictionary<string, object>)errorInfo;
                    object message, typeName, code;
                    error.TryGetValue("ErrorMessage", out message);
                    error.TryGetValue("ErrorTypeName", out typeName);
                    error.TryGetValue("ErrorCode", out code);
                    throw new ServerException(
                        message == null ? "Unknown server error" : message.ToString(),
                        typeName == null ? null : typeName.ToString(),
                        code == null ? 0 : Convert.ToInt32(code));
                }
            }

            Dictionary<int, ClientAction> byId = new Dictionary<int, ClientAction>();
            foreach (ClientAction action in actions)
            {
                byId[action.Id] = action;
            }

            for (int i = 1; i + 1 < response.Count; i += 2)
            {
                int actionId = Convert.ToInt32(response[i]);
                ClientAction action;
                if (byId.TryGetValue(actionId, out action))
                {
                    action.SetResult(response[i + 1]);
                    if (directResult != null)
                    {
                        directResult(response[i + 1]);
                    }
                }
            }
        }

        #endregion

        #region HTTP

        private HttpWebRequest CreateRequest(string url, string contentType, string soapAction)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = contentType;
            request.Timeout = this.RequestTimeout;
            if (this.Credentials != null)
            {
                request.Credentials = this.Credentials;
            }
            if (soapAction != null)
            {
                request.Headers["SOAPAction"] = soapAction;
            }
            if (this.m_formDigestInfo != null && !string.IsNullOrEmpty(this.m_formDigestInfo.DigestValue))
            {
                request.Headers["X-RequestDigest"] = this.m_formDigestInfo.DigestValue;
            }

            this.OnExecutingWebRequest(new WebRequestEventArgs(new WebRequestExecutor(request)));

            return request;
        }

        private string Post(string url, string contentType, string soapAction, string body)
        {
            HttpWebRequest request = this.CreateRequest(url, contentType, soapAction);
            byte[] data = Encoding.UTF8.GetBytes(body);
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>Logs in once through /_vti_bin/authentication.asmx when forms authentication is asked for.</summary>
        private void EnsureFormsLogin()
        {
            if (this.formsLoginDone || this.AuthenticationMode != ClientAuthenticationMode.FormsAuthentication || this.FormsAuthenticationLoginInfo == null)
            {
                return;
            }

            string body =
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                "<Login xmlns=\"http://schemas.microsoft.com/sharepoint/soap/\"><username>" + SecurityElementEscape(this.FormsAuthenticationLoginInfo.LoginName) +
                "</username><password>" + SecurityElementEscape(this.FormsAuthenticationLoginInfo.Password) + "</password></Login>" +
                "</soap:Body></soap:Envelope>";

            string response = this.Post(this.Url + "/_vti_bin/authentication.asmx", "text/xml; charset=utf-8", "\"http://schemas.microsoft.com/sharepoint/soap/Login\"", body);

            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(response);
            XmlNode errorCode = document.SelectSingleNode("//*[local-name()='ErrorCode']");
            if (errorCode == null || !string.Equals(errorCode.InnerText, "NoError", StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("Forms authentication failed: " + (errorCode == null ? "no answer" : errorCode.InnerText));
            }

            this.formsLoginDone = true;
        }

        /// <summary>Gets the request digest from /_vti_bin/sites.asmx when digest handling is on and none is valid.</summary>
        private void EnsureFormDigest()
        {
            if (!this.FormDigestHandlingEnabled)
            {
                return;
            }

            if (this.m_formDigestInfo != null && this.m_formDigestInfo.Expiration > DateTime.UtcNow)
            {
                return;
            }

            try
            {
                string body =
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                    "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                    "<GetUpdatedFormDigestInformation xmlns=\"http://schemas.microsoft.com/sharepoint/soap/\" />" +
                    "</soap:Body></soap:Envelope>";

                string response = this.Post(this.Url + "/_vti_bin/sites.asmx", "text/xml; charset=utf-8", "\"http://schemas.microsoft.com/sharepoint/soap/GetUpdatedFormDigestInformation\"", body);

                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.LoadXml(response);
                XmlNode digest = document.SelectSingleNode("//*[local-name()='DigestValue']");
                XmlNode timeout = document.SelectSingleNode("//*[local-name()='TimeoutSeconds']");
                if (digest != null)
                {
                    int seconds;
                    if (timeout == null || !int.TryParse(timeout.InnerText, out seconds))
                    {
                        seconds = 1800;
                    }

                    this.m_formDigestInfo = new FormDigestInfo
                    {
                        DigestValue = digest.InnerText,
                        Expiration = DateTime.UtcNow.AddSeconds(seconds)
                    };
                }
            }
            catch (WebException)
            {
                // A site without the sites.asmx service answers read requests without a digest.
            }
        }

        private static string SecurityElementEscape(string value)
        {
            return value == null ? string.Empty : System.Security.SecurityElement.Escape(value);
        }

        #endregion
    }

    public class ClientContext : ClientRuntimeContext
    {
        private Web web;

        public ClientContext(string webFullUrl)
            : base(webFullUrl)
        {
        }

        public ClientContext(Uri webFullUrl)
            : base(webFullUrl == null ? null : webFullUrl.ToString())
        {
        }

        /// <summary>The web the context was opened for.</summary>
        public Web Web
        {
            get
            {
                if (this.web == null)
                {
                    ObjectPath requestContext = new ObjectPathStaticProperty(this, "SP.RequestContext", "Current");
                    this.web = new Web(this, new ObjectPathProperty(this, requestContext, "Web"));
                }

                return this.web;
            }
        }
    }
}
