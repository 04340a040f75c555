/*
 * Internal contract for obtaining a host's authentication token and invalidating it by timestamp.
 */
using System.Threading;

namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Management
{
    /// <summary>
    /// Lists and Web Services
    /// </summary>
    internal interface IAuthenticationManager
    {
        /// <summary>
        /// A cached token is invalidated only when this timestamp is newer than the token's own
        /// stamp.
        /// </summary>
        void InvalidateAuthenticationToken(IWebServiceContract webServiceContract, long invalidationTimeStamp);
        Tokens.IAuthenticationToken GetAuthenticationToken(IWebServiceContract webServiceContract, CancellationToken cancellationToken, bool promptForCredentials = true);
    }
}
