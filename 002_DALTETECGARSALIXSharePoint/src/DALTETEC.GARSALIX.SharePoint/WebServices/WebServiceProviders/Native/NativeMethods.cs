/*
 * Declares native entry points that exist in two shim libraries, one built for 32-bit and one for
 * 64-bit processes, each exporting GetService, RegisterService, GetUser and ReleaseService. The
 * internal wrappers choose the matching import from IntPtr.Size, so callers make one call whatever
 * the process bitness. Every argument is a pointer passed by ref, so the native side can read it
 * or write back a new pointer; nothing here marshals strings, and callers prepare and read these
 * pointers themselves.
 */
using System;
using System.Runtime.InteropServices;

namespace DALTETEC.GARSALIX.SharePoint.WebServices.WebServiceProviders.Native
{
    internal static class NativeMethods
    {
        /// <summary>
        /// DllImport loads a library only when one of its functions is first called, so a process
        /// only needs the library matching its own bitness; a missing one throws
        /// DllNotFoundException on that first call.
        /// </summary>
        [DllImport("DALTETEC.GARSALIX.AddinShim.dll", EntryPoint = "GetService", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern void GetService32(ref IntPtr ptrServiceName, ref IntPtr ptrServiceId, ref IntPtr ptrServiceProvider, ref IntPtr ptrServiceUrl, ref IntPtr ptrServiceTokenUrl);

        [DllImport("DALTETEC.GARSALIX.AddinShim64.dll", EntryPoint = "GetService", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern void GetService64(ref IntPtr ptrServiceName, ref IntPtr ptrServiceId, ref IntPtr ptrServiceProvider, ref IntPtr ptrServiceUrl, ref IntPtr ptrServiceTokenUrl);

        [DllImport("DALTETEC.GARSALIX.AddinShim.dll", EntryPoint = "RegisterService", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern void RegisterService32(ref IntPtr ptrToken, ref IntPtr ptrProvider, ref IntPtr ptrUrl, ref IntPtr ptrUsr, ref IntPtr ptrPwd);

        [DllImport("DALTETEC.GARSALIX.AddinShim64.dll", EntryPoint = "RegisterService", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern void RegisterService64(ref IntPtr ptrToken, ref IntPtr ptrProvider, ref IntPtr ptrUrl, ref IntPtr ptrUsr, ref IntPtr ptrPwd);

        [DllImport("DALTETEC.GARSALIX.AddinShim.dll", EntryPoint = "GetUser", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern void GetUser32(ref IntPtr ptrId, ref IntPtr ptrKey, ref IntPtr ptrToken, ref IntPtr ptrProvider, ref IntPtr ptrCal);

        [DllImport("DALTETEC.GARSALIX.AddinShim64.dll", EntryPoint = "GetUser", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern void GetUser64(ref IntPtr ptrId, ref IntPtr ptrKey, ref IntPtr ptrToken, ref IntPtr ptrSProvider, ref IntPtr ptrCal);

        [DllImport("DALTETEC.GARSALIX.AddinShim.dll", EntryPoint = "ReleaseService", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern void ReleaseService32(ref IntPtr ptrServiceName, ref IntPtr ptrErrorCode);

        [DllImport("DALTETEC.GARSALIX.AddinShim64.dll", EntryPoint = "ReleaseService", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern void ReleaseService64(ref IntPtr ptrServiceName, ref IntPtr ptrErrorCode);


        /// <summary>
        /// IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one; calling the wrong-bitness
        /// library would fail with BadImageFormatException, which this check avoids.
        /// </summary>
        internal static void GetService(ref IntPtr ptrServiceName, ref IntPtr ptrServiceId, ref IntPtr ptrServiceProvider, ref IntPtr ptrServiceUrl, ref IntPtr ptrServiceTokenUrl)
        {
            if (IntPtr.Size != 8)
            {
                GetService32(ref ptrServiceName, ref ptrServiceId, ref ptrServiceProvider, ref ptrServiceUrl, ref ptrServiceTokenUrl);
            }
            else
            {
                GetService64(ref ptrServiceName, ref ptrServiceId, ref ptrServiceProvider, ref ptrServiceUrl, ref ptrServiceTokenUrl);
            }
        }

        /// <summary>
        /// Same bitness dispatch as GetService; the five pointers are forwarded by ref unchanged,
        /// so anything the native side writes back reaches the caller.
        /// </summary>
        internal static void RegisterService(ref IntPtr ptrToken, ref IntPtr ptrProvider, ref IntPtr ptrUrl, ref IntPtr ptrUsr, ref IntPtr ptrPwd)
        {
            if (IntPtr.Size != 8)
            {
                RegisterService32(ref ptrToken, ref ptrProvider, ref ptrUrl, ref ptrUsr, ref ptrPwd);
            }
            else
            {
                RegisterService64(ref ptrToken, ref ptrProvider, ref ptrUrl, ref ptrUsr, ref ptrPwd);
            }
        }

        /// <summary>
        /// Same bitness dispatch; values the native function writes into these ref pointers are
        /// visible to the caller after the call returns.
        /// </summary>
        internal static void GetUser(ref IntPtr ptrId, ref IntPtr ptrKey, ref IntPtr ptrToken, ref IntPtr ptrProvider, ref IntPtr ptrCal)
        {
            if (IntPtr.Size != 8)
            {
                GetUser32(ref ptrId, ref ptrKey, ref ptrToken, ref ptrProvider, ref ptrCal);
            }
            else
            {
                GetUser64(ref ptrId, ref ptrKey, ref ptrToken, ref ptrProvider, ref ptrCal);
            }
        }

        /// <summary>
        /// Same bitness dispatch; the second pointer is passed by ref so the native side can write
        /// a result back into it.
        /// </summary>
        internal static void ReleaseService(ref IntPtr ptrServiceName, ref IntPtr ptrErrorCode)
        {
            if (IntPtr.Size != 8)
            {
                ReleaseService32(ref ptrServiceName, ref ptrErrorCode);
            }
            else
            {
                ReleaseService64(ref ptrServiceName, ref ptrErrorCode);
            }
        }
    }
}
