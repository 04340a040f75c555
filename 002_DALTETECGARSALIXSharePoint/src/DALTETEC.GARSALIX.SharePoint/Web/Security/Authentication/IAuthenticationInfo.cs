/*
 * Exposes a single read-only name for authentication details attached to a token.
 */
namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication
{
  internal interface IAuthenticationInfo
  {
    string Name { get; }
  }
}
