/*
 * Declares two Win32 imports, one that writes a cookie into the WinINet cookie store and one that
 * redirects a predefined registry key. It also provides a helper that reads the native handle out
 * of a RegistryKey by reflection.
 */
namespace DALTETEC.GARSALIX.SharePoint.Web.Utilities.MUI.Helpers
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using Microsoft.Win32;
    
    internal class NativeMethods
    {
        /// <summary>
        /// LanguageSwitcher uses this to put cookies into the WinINet store for the service URL.
        /// The bool result reports success, and SetLastError lets callers read the Win32 error
        /// code.
        /// </summary>
        [DllImport(@"wininet.dll", SetLastError = true)]
        internal static extern bool InternetSetCookie(
                                            string lpszUrl, 
                                            string lpszCookieName, 
                                            string lpszCookieData);

        [DllImport(@"advapi32.dll", SetLastError = true)]
        internal static extern long RegOverridePredefKey(IntPtr hkey, IntPtr hnewKey);

        /// <summary>
        /// Reads RegistryKey's non-public instance field named hkey. If the runtime has no such
        /// field, GetField returns null and the GetValue call throws NullReferenceException. The
        /// handle belongs to the key, so it is only usable while the key is open.
        /// </summary>
        internal static System.Runtime.InteropServices.SafeHandle GetRegistryKeyHandle(RegistryKey registryKey)
        {
            var type = typeof(RegistryKey);
            var hkeyField = type.GetField(@"hkey", BindingFlags.Instance | BindingFlags.NonPublic);
            var hkey = (System.Runtime.InteropServices.SafeHandle)hkeyField.GetValue(registryKey);

            return hkey;
        }
    }
}
