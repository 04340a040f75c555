/*
 * Browser control for claims sign-in that prompts for credentials instead of sending default ones.
 */
using DALTETEC.GARSALIX.SharePoint.Client.Controls;

namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Providers.Claims.Controls
{
    #region Classes

    internal class ClaimsBrowserControl : BrowserBase
    {
        #region Constructors

        public ClaimsBrowserControl()
        {
            this.PreAuthenticate = false;
            this.UseDefaultCredentials = false;
            this.AskForCredentials = true;
        }
        
        #endregion
    }
    
    #endregion
}
