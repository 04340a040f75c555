/*
 * Declares P/Invoke entry points into wininet.dll and urlmon.dll, COM interfaces for URL binding,
 * and a few managed wrappers. Wininet covers reading and writing cookies and setting Internet
 * options. Its int overload of InternetSetOption copies the value into unmanaged memory for the
 * raw call. Urlmon holds the feature and flag enums, session option codes and the binding-UI and
 * authentication interfaces. It also has wrappers that turn the feature APIs' HRESULTs into
 * booleans.
 */
namespace DALTETEC.GARSALIX.Infrastructure.Windows.Interop
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    public class Wininet
    {
        /// <summary>
        /// No CharSet is set here or on InternetSetCookieEx, so their strings marshal as ANSI;
        /// InternetSetCookie uses CharSet.Auto. size goes in as the capacity of cookieData and
        /// comes back set by the API.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true, EntryPoint = "InternetGetCookie")]
        public static extern Boolean InternetGetCookie(string url, string cookieName, System.Text.StringBuilder cookieData, ref int size);

        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "InternetSetCookie")]
        public static extern bool InternetSetCookie(string lpszUrl, string lpszCookieName, string lpszCookieData);

        [DllImport("wininet.dll", SetLastError = true, EntryPoint = "InternetSetCookieEx")]
        public static extern bool InternetSetCookieEx(string url, string cookieName, System.Text.StringBuilder cookieData, uint dwFlags, IntPtr lpReserved);

        /// <summary>
        /// SetLastError lets a caller read Marshal.GetLastWin32Error after a false result.
        /// </summary>
        [DllImport("wininet.dll", EntryPoint = "InternetSetOption", SetLastError = true)]
        public static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, Int32 lpdwBufferLength);

        /// <summary>
        /// Allocates a 4-byte unmanaged buffer, writes option into it and passes it with a null
        /// handle, so the option applies globally rather than to one session. It then frees the
        /// buffer and returns the API's result. For example, option 1 becomes a 4-byte buffer
        /// holding 1.
        /// </summary>
        public static bool InternetSetOption(int dwOption, int option)
        {
            var success = false;

            var ptrOption = Marshal.AllocHGlobal(4);

            Marshal.WriteInt32(ptrOption, option);

            success = InternetSetOption(IntPtr.Zero, dwOption, ptrOption, 4);

            Marshal.FreeHGlobal(ptrOption);

            return success;
        }
    }

    public class Urlmon
    {
        /// <summary>
        /// Cast to int and passed as featureEntry. The members run from 0 to 27, so MAX = 28 equals
        /// the count of features before it.
        /// </summary>
        public enum INTERNETFEATURELIST
        {
            OBJECT_CACHING = 0,
            ZONE_ELEVATION = 1,
            MIME_HANDLING = 2,
            MIME_SNIFFING = 3,
            WINDOW_RESTRICTIONS = 4,
            WEBOC_POPUPMANAGEMENT = 5,
            BEHAVIORS = 6,
            DISABLE_MK_PROTOCOL = 7,
            LOCALMACHINE_LOCKDOWN = 8,
            SECURITYBAND = 9,
            RESTRICT_ACTIVEXINSTALL = 10,
            VALIDATE_NAVIGATE_URL = 11,
            RESTRICT_FILEDOWNLOAD = 12,
            ADDON_MANAGEMENT = 13,
            PROTOCOL_LOCKDOWN = 14,
            HTTP_USERNAME_PASSWORD_DISABLE = 15,
            SAFE_BINDTOOBJECT = 16,
            UNC_SAVEDFILECHECK = 17,
            GET_URL_DOM_FILEPATH_UNENCODED = 18,
            TABBED_BROWSING = 19,
            SSLUX = 20,
            DISABLE_NAVIGATION_SOUNDS = 21,
            DISABLE_LEGACY_COMPRESSION = 22,
            FORCE_ADDR_AND_STATUS = 23,
            XMLHTTP = 24,
            DISABLE_TELNET_PROTOCOL = 25,
            FEEDS = 26,
            BLOCK_INPUT_PROMPTS = 27,
            MAX = 28,
        }

        /// <summary>
        /// Each value is a single bit; it is cast to int and passed as dwFlags to choose the scope
        /// of a feature call.
        /// </summary>
        public enum INTERNETSETFEATUREFLAGS
        {
            THREAD = 0x0001,
            PROCESS = 0x0002,
            REGISTRY = 0x0004,
            THREAD_LOCALMACHINE = 0x0008,
            THREAD_INTRANET = 0x0010,
            THREAD_TRUSTED = 0x0020,
            THREAD_INTERNET = 0x0040,
            THREAD_RESTRICTED = 0x0080
        }

        /// <summary>
        /// Option codes for UrlMkSetSessionOption and UrlMkGetSessionOption.
        /// </summary>
        public const int URLMON_OPTION_USERAGENT = 0x10000001;
        public const int URLMON_OPTION_USERAGENT_REFRESH = 0x10000002;

        /// <summary>
        /// In COM this interface derives from IWindowForBindingUI, and IUnknown-based .NET
        /// interfaces inherit no slots. GetWindow is therefore redeclared first to keep the vtable
        /// order. PreserveSig returns HRESULTs as ints instead of throwing.
        /// </summary>
        [ComImport]
        [Guid("79eac9d7-bafa-11ce-8c82-00aa004ba90b")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [ComVisible(true)]
        public interface IHttpSecurity
        {
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetWindow([In] ref Guid rguidReason, [In, Out] ref IntPtr phwnd);

            [PreserveSig]
            int OnSecurityProblem([In, MarshalAs(UnmanagedType.U4)] uint dwProblem);
        }

        [ComImport]
        [Guid("79eac9d5-bafa-11ce-8c82-00aa004ba90b")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [ComVisible(true)]
        public interface IWindowForBindingUI
        {
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetWindow([In] ref Guid rguidReason, [In, Out] ref IntPtr phwnd);

        }

        [ComImport]
        [Guid("79eac9d0-baf9-11ce-8c82-00aa004ba90b")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IAuthenticate
        {
            /// <summary>
            /// The strings are marshaled as wide strings in both directions, so an implementation
            /// can set the user name and password; the int result is the HRESULT.
            /// </summary>
            [PreserveSig]
            int Authenticate(
                [In, Out] ref IntPtr phwnd,
                [In, Out, MarshalAs(UnmanagedType.LPWStr)] ref string pszUsername,
                [In, Out, MarshalAs(UnmanagedType.LPWStr)] ref string pszPassword);
        }

        public static class Standard
        {
            [DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
            public static extern int UrlMkSetSessionOption(int dwOption, string pBuffer, int dwBufferLength, int dwReserved);

            [DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
            public static extern int UrlMkGetSessionOption(int dwOption, StringBuilder pBuffer, int dwBufferLength, ref int pdwBufferLength, int dwReserved);

            /// <summary>
            /// The HRESULT comes back as an int rather than as an exception.
            /// SuppressUnmanagedCodeSecurity skips the runtime's security stack walk on each call.
            /// </summary>
            [DllImport("urlmon.dll", ExactSpelling = true)]
            [System.Security.SecurityCritical]
            [System.Security.SuppressUnmanagedCodeSecurity]
            [return: MarshalAs(UnmanagedType.Error)]
            public static extern int CoInternetSetFeatureEnabled(
                int featureEntry,
                [MarshalAs(UnmanagedType.U4)] int dwFlags,
                bool fEnable);

            [DllImport("urlmon.dll", ExactSpelling = true)]
            [System.Security.SecurityCritical]
            [System.Security.SuppressUnmanagedCodeSecurity]
            [return: MarshalAs(UnmanagedType.Error)]
            public static extern int CoInternetIsFeatureEnabled(
                int featureEntry,
                int dwFlags);
        }

        public static bool InternetSetFeatureEnabled(INTERNETFEATURELIST feature, INTERNETSETFEATUREFLAGS target, bool enabled)
        {
            var result = Standard.CoInternetSetFeatureEnabled((int)feature, (int)target, enabled);

            // Only S_OK (0) counts as success; any other code, including S_FALSE (1), gives false.
            return (result == 0);
        }

        public static bool IsInternetSetFeatureEnabled(INTERNETFEATURELIST feature, INTERNETSETFEATUREFLAGS target)
        {
            var result = Standard.CoInternetIsFeatureEnabled((int)feature, (int)target);

            // The API reports S_OK when the feature is enabled and S_FALSE (1) when it is
            // disabled, so 0 maps to true and 1 to false. An error code also gives false.
            return (result == 0);
        }
    }
}
