/*
 * Contract for obtaining and invalidating authentication tokens for a given web service contract,
 * with cancellable retrieval.
 */
using System.Threading;

namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication
{
  internal interface IAuthenticationManager
  {
    void InvalidateAuthenticationToken(IWebServiceContract webServiceContract, long invalidationTimeStamp);
    /// <summary>
    /// Because promptForCredentials defaults to true, callers that omit it allow credential
    /// prompting.
    /// </summary>
    IAuthenticationToken GetAuthenticationToken(IWebServiceContract webServiceContract, CancellationToken cancellationToken, bool promptForCredentials = true);
  }
}
