namespace DALTETEC.GARSALIX.SharePoint.Client.Controls.Browser.Native
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM helpers for the browser site.
    /// </summary>
    internal static class ComExt
    {
        /// <summary>
        /// Queries the COM callable wrapper of a managed object for an interface.
        /// </summary>
        /// <param name="obj">The managed object.</param>
        /// <param name="riid">The interface identifier.</param>
        /// <param name="ppvObject">Receives the interface pointer (AddRef'ed), or IntPtr.Zero.</param>
        /// <returns>S_OK, or E_NOINTERFACE when the object does not give the interface.</returns>
        public static int QueryInterface(object obj, ref Guid riid, ref IntPtr ppvObject)
        {
            // GetIUnknownForObject adds a reference to the wrapper, so the finally block releases
            // it once the query is done, even if the query throws.
            IntPtr unknown = Marshal.GetIUnknownForObject(obj);
            try
            {
                // On success QueryInterface adds its own reference to ppvObject, and the caller
                // must release it. On E_NOINTERFACE ppvObject comes back as IntPtr.Zero.
                return Marshal.QueryInterface(unknown, ref riid, out ppvObject);
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }
    }
}
