using System;

namespace DALTETEC.GARSALIX.SharePoint
{
    /// <summary>
    /// GARSALIX Service Manager for Authentications
    /// </summary>
    public interface IWebServiceProvider
    {
        /// <summary>
        /// create a new web service provider instance
        /// </summary>
        /// <param name="ptrServiceName">service name</param>
        /// <param name="ptrServiceId">service id</param>
        /// <param name="ptrClientId">client (vendor,...)</param>
        /// <returns></returns>
        IntPtr RegisterServiceProvider(IntPtr ptrServiceName, IntPtr ptrServiceId, IntPtr ptrClientId);
    }
}
