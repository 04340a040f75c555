/*
 * Signs in to a forms-authenticated server by running a separate browser executable and turning
 * the cookies it returns into an authentication token. GetAuthenticationInfo sends an OPTIONS
 * request, and ParseAuthenticationInfo takes the login and return URLs from two response headers.
 * Authenticate runs the browser once without validation and checks the cookies. If those cookies
 * do not yield both a web id and a login name, it runs the browser again with validation and takes
 * the identity from the browser's response. LoginUsingBrowser exchanges a serialized request and
 * response with the child process through a named memory-mapped file, in write, launch, wait, read
 * order.
 */
using DALTETEC.GARSALIX.SharePoint.Sx;
using DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Tokens;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Providers.Browser
{
    internal sealed class BrowserAuthenticationProvider : IAuthenticationProvider, IDisposable
    {
        internal const string WEB_REQUEST_METHOD_OPTIONS = "OPTIONS";
        internal const string WEB_RESPONSE_HEADER_AUTH_RETURN_URL = "X-FORMS_BASED_AUTH_RETURN_URL";
        /// <summary>
        /// The value of this header is used as the login URL, not only as a flag.
        /// </summary>
        internal const string WEB_RESPONSE_HEADER_AUTH_REQUIRED = "X-FORMS_BASED_AUTH_REQUIRED";

        /// <summary>
        /// Authenticate locks on this object, so only one browser sign-in runs at a time on a given
        /// provider instance.
        /// </summary>
        private readonly object syncLocker = new object();

        #region Constructors
        public BrowserAuthenticationProvider(BrowserAuthenticationInfo authenticationInfo, IWebServiceLocator webServiceLocator, IWebServiceContract webServiceContract, CancellationToken cancellationToken)
        {
            if (authenticationInfo == null)
            {
                throw new ArgumentNullException("authenticationInfo");
            }

            if (webServiceLocator == null)
            {
                throw new ArgumentNullException("webServiceLocator");
            }

            if (webServiceContract == null)
            {
                throw new ArgumentNullException("webServiceContract");
            }

            this.AuthenticationInfo = authenticationInfo;
            this.WebServiceLocator = webServiceLocator;
            this.WebServiceContract = webServiceContract;
            this.CancellationToken = cancellationToken;
        }
        #endregion   

        #region Public Properties
        /// <summary>
        /// Both properties return false, and Authenticate gets its result from the browser sign-in,
        /// not from the credential it is passed.
        /// </summary>
        public bool CanUseDefaultCredentials
        {
            get
            {
                return false;
            }
        }

        public bool CanUseNetworkCredentials
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region Internal Properties
        public BrowserAuthenticationInfo AuthenticationInfo
        {
            get;
            set;
        }

        private IWebServiceLocator WebServiceLocator
        {
            get;
            set;
        }

        public IWebServiceContract WebServiceContract
        {
            get;
            set;
        }

        public CancellationToken CancellationToken
        {
            get;
            set;
        }
        #endregion

        #region Internal Methods
        internal static BrowserAuthenticationInfo GetAuthenticationInfo(IWebServiceLocator webServiceLocator, IWebServiceContract webServiceContract, CancellationToken cancellationToken)
        {
            BrowserAuthenticationInfo authenticationInfo = null;
            WebRequest webRequest = webServiceLocator.GetWebRequest(webServiceContract, webServiceContract.ServiceUrl, cancellationToken, false, false);
            // OPTIONS asks only for the headers, and the response body is not read.
            webRequest.Method = WEB_REQUEST_METHOD_OPTIONS;
            WebResponse webResponse = null;

            try
            {
                webResponse = webRequest.GetResponse();
            }
            catch (WebException webException)
            {
                // For error status codes such as 401, the WebException still carries the response,
                // so its headers can be read. When there is no response at all, this is null and
                // the result is null.
                webResponse = webException.Response;
            }

            try
            {
                if (webResponse != null)
                {
                    authenticationInfo = BrowserAuthenticationProvider.ParseAuthenticationInfo(webResponse);
                }            
            }
            catch
            {
                // Any failure while parsing gives null instead of an exception.
                authenticationInfo = null;
            }
            finally
            {
                if (webResponse != null)
                {
                    // Closing the response releases the connection on every path.
                    webResponse.Close();
                }
            }

            return authenticationInfo;
        }

        internal static BrowserAuthenticationInfo ParseAuthenticationInfo(WebResponse webResponse)
        {
            BrowserAuthenticationInfo authenticationInfo = null;

            try
            {
                BrowserAuthenticationInfo info = new BrowserAuthenticationInfo();

                if (webResponse.Headers[BrowserAuthenticationProvider.WEB_RESPONSE_HEADER_AUTH_REQUIRED] != null)
                {
                    info.LoginUrl = webResponse.Headers[BrowserAuthenticationProvider.WEB_RESPONSE_HEADER_AUTH_REQUIRED];
                }

                if (webResponse.Headers[BrowserAuthenticationProvider.WEB_RESPONSE_HEADER_AUTH_RETURN_URL] != null)
                {
                    info.ReturnUrl = webResponse.Headers[BrowserAuthenticationProvider.WEB_RESPONSE_HEADER_AUTH_RETURN_URL];
                }

                // Both URLs must be non-blank. If either is missing, the result is null.
                if (!string.IsNullOrWhiteSpace(info.LoginUrl) && !string.IsNullOrWhiteSpace(info.ReturnUrl))
                {
                    authenticationInfo = info;
                }          
            }
            catch
            {
                authenticationInfo = null;
            }

            return authenticationInfo;
        }
        #endregion

        #region Public Methods
        public IAuthenticationToken Authenticate(NetworkCredential networkCredential)
        {
            AuthenticationToken authenticationToken = null;

            lock (this.syncLocker)
            {
                CookieContainer cookieContainer = null;
                string loginName = null;
                Guid webId = Guid.Empty;
                // Load Authentication Cookies First.
                BrowserAuthenticationResponse browserAuthenticationResponse = this.LoginUsingBrowser(validateResponse: false);
                
                // The first pass runs the browser without validation and takes whatever cookies it
                // returns.
                if (browserAuthenticationResponse != null && browserAuthenticationResponse.CookieContainer != null)
                {
                    cookieContainer = browserAuthenticationResponse.CookieContainer;
                    // The web id and login name are taken from the cookies. An empty Guid or a
                    // blank name means the cookies do not yet identify a user and a web.
                    BrowserAuthenticationValidator.ValidateAuthenticationCookies(this.WebServiceContract.ServiceUrl, cookieContainer, out webId, out loginName);

                    if (webId == Guid.Empty || string.IsNullOrWhiteSpace(loginName))
                    {                       
                        // In the second pass the browser validates the sign-in itself, and its
                        // response supplies the identity directly.
                        browserAuthenticationResponse = this.LoginUsingBrowser(validateResponse: true);

                        if (browserAuthenticationResponse != null && browserAuthenticationResponse.CookieContainer != null)
                        {
                            cookieContainer = browserAuthenticationResponse.CookieContainer;
                            loginName = browserAuthenticationResponse.UserLoginName;
                            webId = browserAuthenticationResponse.WebId;
                        }
                    }                
                }

                // All four conditions must hold, and anything else, including a null browser
                // response, ends in UnauthorizedAccessException.
                if (cookieContainer != null && cookieContainer.Count > 0 && !string.IsNullOrWhiteSpace(loginName) && webId != Guid.Empty)
                {
                    // The token is bound to the contract's HostId and expires one day after the
                    // local current time, a span that does not come from the cookies.
                    authenticationToken = new DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Tokens.AuthenticationToken(this.WebServiceContract.HostId)
                    {
                        LoginName = loginName,
                        AuthenticationInfo = this.AuthenticationInfo,
                        Cookies = cookieContainer,
                        HasAuthenticationCookie = true,
                        Expires = DateTime.Now.AddDays(1),
                   
                    };                   
                }
                else
                {
                    throw new UnauthorizedAccessException();
                }            
            }

            return authenticationToken;          
        }

        /// <summary>
        /// No unmanaged resources are held, so Dispose has nothing to release.
        /// </summary>
        public void Dispose()
        {

        }
        #endregion

        #region Private Methods
        private BrowserAuthenticationResponse LoginUsingBrowser(bool validateResponse)
        {
            BrowserAuthenticationResponse browserAuthenticationResponse = null;
            // The browser executable is expected in the same directory as this assembly.
            string startPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "DALTETEC.GARSALIX.Browser.exe");
            // A new GUID per call gives each exchange its own map name, and that name is the only
            // argument the child process receives.
            string memoryMappedFileViewName = Guid.NewGuid().ToString();
            // 1024 * 1024 * 10 = 10,485,760 bytes, and both the serialized request and the
            // response must fit in this space.
            int memoryMappedFileCapacity = 1024 * 1024 * 10; // 10MB
            BinaryFormatter formatter = new BinaryFormatter();
            // The binder maps the types in the response onto this assembly during deserialization.
            formatter.Binder = new PreMergeToMergedDeserializationBinder();
            
            // The map stays open across the write, the child's run and the read, so the child can
            // open it by name while it exists.
            using (MemoryMappedFile mappedMemory = MemoryMappedFile.CreateNew(memoryMappedFileViewName, memoryMappedFileCapacity))
            {
                using (MemoryMappedViewStream mappedView = mappedMemory.CreateViewStream())
                {                
                    // 1. Serialize browser request into memory mapped file so the worker exe can read it.
                    BrowserAuthenticationRequest browserAuthenticationRequest = new BrowserAuthenticationRequest()
                    {
                        LoginUrl = this.AuthenticationInfo.LoginUrl,
                        ReturnUrl = this.AuthenticationInfo.ReturnUrl,
                        ServiceUrl = this.WebServiceContract.ServiceUrl,
                        ValidateResponse = validateResponse
                    };

                    mappedView.Seek(0, SeekOrigin.Begin);
                    // The request is written at offset 0, and the child's response is read back
                    // from the same offset.
                    formatter.Serialize(mappedView, browserAuthenticationRequest);
                }

                // 2. Launch the worker exe by passing the memory mapped file name and wait for it to exit.
                using (Process browserProcess = new Process())
                {
                    browserProcess.StartInfo.FileName = startPath;
                    browserProcess.StartInfo.Arguments = memoryMappedFileViewName;
                    browserProcess.Start();
                    // The parent blocks until the browser process exits, and the response is read
                    // only after that.
                    browserProcess.WaitForExit();
                }
                           
                // 3. Read the browser response from memory mapped file.
                using (MemoryMappedViewStream mappedView = mappedMemory.CreateViewStream())
                {                    
                    // The whole capacity is copied into a buffer, and deserialization stops once
                    // one object graph has been read.
                    byte[] memoryMappedFileBytes = new byte[memoryMappedFileCapacity];

                    if (mappedView.CanRead)
                    {
                        mappedView.Seek(0, SeekOrigin.Begin);
                        mappedView.Read(memoryMappedFileBytes, 0, memoryMappedFileCapacity);
                        // The `as` cast gives null when the deserialized object is not a
                        // BrowserAuthenticationResponse.
                        browserAuthenticationResponse = formatter.Deserialize(new MemoryStream(memoryMappedFileBytes)) as BrowserAuthenticationResponse;
                    }
                }
            }

            return browserAuthenticationResponse;
        }
        #endregion
    }

    /* Binds deserialized types to the executing assembly, regardless of the assembly name
     * recorded by the worker exe when it serialized them.
     */
    internal sealed class PreMergeToMergedDeserializationBinder : SerializationBinder
    {
        /// <summary>
        /// The recorded assembly name is discarded, and the type name is joined with this
        /// assembly's full name, for example "Ns.SomeType, " followed by the executing assembly's
        /// FullName. Type.GetType returns null when no such type exists.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type resultType = null;
            string curAssemblyName = Assembly.GetExecutingAssembly().FullName;
            resultType = Type.GetType(string.Format("{0}, {1}", typeName, curAssemblyName));
            return resultType;
        }
    }
}
