/*
 * A WebClient that sets up each HTTP request it creates for calls to SharePoint web services.
 * Before a request goes out, the override attaches the shared cookie container and the client
 * certificates. It also adds headers, sets the request language and turns on pre-authentication.
 * Callers must set CookieContainer and UserCertificates before making requests.
 */
using System;
using System.Collections.Generic;
using System.Net;
using DALTETEC.GARSALIX.SharePoint.Web.Utilities.MUI;
using System.Security.Cryptography.X509Certificates;

namespace DALTETEC.GARSALIX.SharePoint.WebServices
{
    public class WebServiceClient : WebClient
    {
        public WebServiceClient()
            : base()
        {
        }

        /// <summary>
        /// One container reused by every request, so cookies set by one response are sent with
        /// later requests.
        /// </summary>
        public CookieContainer CookieContainer
        {
            get;
            set;
        }

        public X509Certificate[] UserCertificates
        {
            get;
            set;
        }

        public bool AllowWriteStreamBuffering
        {
            get;
            set;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            HttpWebRequest request = base.GetWebRequest(address) as HttpWebRequest;

            if(!this.UseDefaultCredentials)
                request.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");
            request.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");
            request.AllowAutoRedirect = true;
            request.CookieContainer = this.CookieContainer;
            request.ClientCertificates.AddRange(this.UserCertificates);
            // Lets the current language setting add its language information to every outgoing
            // request.
            LanguageSwitcher.Current.SetWebRequestLanguage(request);

            request.PreAuthenticate = true;
            request.AllowWriteStreamBuffering = AllowWriteStreamBuffering;
            return request;
        }
    }
}
