/*
 * Checks whether a cookie container authenticates against a SharePoint site by using it on a
 * client context to load the web's Id and the current user's login name. Any exception is logged
 * at debug level and swallowed, so callers detect failure by webId still being Guid.Empty and
 * userLoginName still null.
 */
using Microsoft.SharePoint.Client;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.SharePoint.Net;
using System;
using System.Net;

namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Providers.Browser
{
    public static class BrowserAuthenticationValidator
    {
        public static void ValidateAuthenticationCookies(string serviceUrl, CookieContainer cookieContainer, out Guid webId, out string userLoginName)
        {
            webId = Guid.Empty;
            userLoginName = null;

            try
            {
                // With a blank URL or an empty container no request is made and the outputs keep
                // their empty values.
                if (!string.IsNullOrWhiteSpace(serviceUrl) && cookieContainer != null && cookieContainer.Count > 0)
                {
                    var cm = ServiceLocator.Current.GetInstance<SpConnectionManager>();
                    var request = new SpConnectionRequest(serviceUrl, null, default(System.Threading.CancellationToken), false, false);
                    using (var context = cm.CreateClientContext(request))
                    {
                        // The cookies have to be attached before the query runs so that the
                        // request is sent with them.
                        context.WebRequestProperties.CookieContainer = cookieContainer;
                        GetWebIdAndLoginName(context, out webId, out userLoginName);
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Current.Log(exc.ToString(), Category.Debug, Priority.High);
            }
        }

        private static void GetWebIdAndLoginName(ClientContext clientContext, out Guid webId, out string loginName)
        {
            webId = Guid.Empty;
            loginName = null;

            var web = clientContext.Web;
            var user = web.CurrentUser;

            // Both loads are queued and sent in a single ExecuteQuery round trip; reading Id or
            // LoginName before it runs would fail.
            clientContext.Load(web, w => w.Id);
            clientContext.Load(user, u => u.LoginName);

            clientContext.ExecuteQuery();

            webId = web.Id;
            loginName = user.LoginName;
        }
    }
}
