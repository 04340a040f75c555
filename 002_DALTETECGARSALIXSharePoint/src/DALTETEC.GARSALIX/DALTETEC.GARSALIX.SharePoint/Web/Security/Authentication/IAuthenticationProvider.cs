using System;
using System.Net;

namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication
{
  internal interface IAuthenticationProvider : IDisposable
  {
    IAuthenticationToken Authenticate(NetworkCredential networkCredential);
    bool CanUseDefaultCredentials { get; }
    bool CanUseNetworkCredentials { get; }
  }
}
