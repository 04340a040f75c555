/*
 * Contract for a disposable provider that turns a network credential into an authentication token
 * and reports which credential kinds it accepts.
 */
using System;
using System.Net;
using DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Tokens;

namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication
{
  internal interface IAuthenticationProvider : IDisposable
  {
    IAuthenticationToken Authenticate(NetworkCredential networkCredential);
    bool CanUseDefaultCredentials { get; }
    bool CanUseNetworkCredentials { get; }
  }
}
