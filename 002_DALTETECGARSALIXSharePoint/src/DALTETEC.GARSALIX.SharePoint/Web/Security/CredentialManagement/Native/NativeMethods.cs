/*
 * Declares P/Invoke entry points into the Windows credential APIs in Advapi32 and credui, plus
 * CoTaskMemFree from ole32, along with buffer-length limits for the CredUI prompts. Callers use
 * them to read, write and free stored credentials, to show graphical or console credential
 * prompts, to split user names into user and domain, and to pack or unpack authentication buffers.
 */
namespace DALTETEC.GARSALIX.SharePoint.Web.Security.CredentialManagement.Native
{
    using System;
    using System.Text;
    using System.Runtime.InteropServices;
    using System.Runtime.ConstrainedExecution;
    using System.Security.Permissions;

    public class NativeMethods
    {
        /// <summary>
        /// Character limits used to size the StringBuilders passed as the maxUserName, maxPassword
        /// and similar arguments of the prompt calls.
        /// </summary>
        public const int CREDUI_MAX_USERNAME_LENGTH = 515;
        public const int CREDUI_MAX_PASSWORD_LENGTH = 256;
        public const int CREDUI_MAX_DOMAIN_LENGTH = 256;
        public const int CREDUI_MAX_MESSAGE_LENGTH = 32767;
        public const int CREDUI_MAX_CAPTION_LENGTH = 128;

        /// <summary>
        /// Number of bytes in one UTF-16 character.
        /// </summary>
        private const int UNICODE_BYTE = 2;

        /// <summary>
        /// Reads a stored credential. On success CredentialPtr points to a native buffer that must
        /// be released with CredFree. Because SetLastError is on, Marshal.GetLastWin32Error gives
        /// the failure reason.
        /// </summary>
        [DllImport("Advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "CredReadW",
           SetLastError = true)]
        public static extern bool CredRead(string target, CRED_TYPE type, int reservedFlag,
              out IntPtr CredentialPtr);
        /// <summary>
        /// The struct is passed by reference, so the string and blob pointers inside it must stay
        /// valid for the whole call.
        /// </summary>
        [DllImport("Advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "CredWriteW",
           SetLastError = true)]
        public static extern bool CredWrite([In] ref CREDENTIAL_NATIVE_WRAPPER userCredential,
                                  [In] UInt32 flags);
        /// <summary>
        /// Releases buffers returned by CredRead.
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint = "CredFree", SetLastError = true)]
        public static extern bool CredFree([In] IntPtr cred);

        /// <summary>
        /// The common pattern is to call once with a zero pointer to learn the size in
        /// pcbPackedCredentials, allocate that many bytes, then call again.
        /// </summary>
        [DllImport("credui.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool CredPackAuthenticationBuffer(int dwFlags, string pszUserName, string pszPassword,
                                                               IntPtr pPackedCredentials, ref int pcbPackedCredentials);

        /// <summary>
        /// Declared with CharSet.Ansi, so the user name and password StringBuilders are marshaled
        /// as ANSI text, unlike the Unicode declarations around it. iSave passes the save-checkbox
        /// state in and out.
        /// </summary>
        [DllImport("credui.dll", CharSet = CharSet.Ansi)]
        public static extern CREDUI_ERRORS CredUIPromptForCredentials(
            ref CREDUI_INFO credirUR,
            string targetName,
            IntPtr reserved1,
            int iError,
            System.Text.StringBuilder userName,
            int maxUserName,
            System.Text.StringBuilder password,
            int maxPassword,
            ref int iSave,
            CREDUI_FLAGS flags);

        /// <summary>
        /// The output buffer is allocated by the system and is released with CoTaskMemFree,
        /// declared below.
        /// </summary>
        [DllImport("credui.dll", CharSet = CharSet.Unicode, EntryPoint = "CredUIPromptForWindowsCredentialsW")]
        public static extern CREDUI_ERRORS CredUIPromptForWindowsCredentials(
            ref CREDUI_INFO notUsedHere,
            uint authError,
            ref IntPtr authPackage,
            IntPtr InAuthBuffer,
            uint InAuthBufferSize,
            out IntPtr refOutAuthBuffer,
            out uint refOutAuthBufferSize,
            ref bool fSave,
            CREDUIWIN_FLAGS flags
            );

        /// <summary>
        /// Console counterpart of CredUIPromptForCredentials, taking the same buffer and flag
        /// parameters.
        /// </summary>
        [DllImport("credui.dll", CharSet = CharSet.Unicode, EntryPoint = "CredUICmdLinePromptForCredentialsW")]
        public static extern CREDUI_ERRORS CredUICmdLinePromptForCredentials(
            string targetName,
            IntPtr reserved1,
            int iError,
            System.Text.StringBuilder userName,
            int maxUserName,
            System.Text.StringBuilder password,
            int maxPassword,
            ref int iSave,
            CREDUI_FLAGS flags);

        /// <summary>
        /// confirm is marshaled as a four-byte Win32 BOOL.
        /// </summary>
        [DllImport("credui.dll", CharSet = CharSet.Unicode, EntryPoint = "CredUIConfirmCredentialsW")]
        public static extern CREDUI_ERRORS CredUIConfirmCredentials(string targetName, [MarshalAs(UnmanagedType.Bool)] bool confirm);

        /// <summary>
        /// Splits a full user name into user and domain parts. Each part is written into its
        /// StringBuilder, sized by the matching max argument.
        /// </summary>
        [DllImport("credui.dll", CharSet = CharSet.Unicode, EntryPoint = "CredUIParseUserNameW")]
        public static extern CREDUI_ERRORS CredUIParseUserName(string userName,
            System.Text.StringBuilder user, int maxUser,
            System.Text.StringBuilder domain, int maxDomain);

        /// <summary>
        /// The three output pointers are buffers allocated by the caller. Each count is in
        /// characters and is updated on return.
        /// </summary>
        [DllImport("credui.dll", CharSet = CharSet.Unicode, EntryPoint = "CredUnPackAuthenticationBufferW")]
        internal static extern bool CredUnPackAuthenticationBuffer(
            uint dwFlags,
            IntPtr pAuthBuffer,
            uint cbAuthBuffer,
            [Out] IntPtr pszUserName,
            ref uint pcchMaxUserName,
            [Out] IntPtr pszDomainName,
            ref uint pcchMaxDomainName,
            [Out] IntPtr pszPassword,
            ref uint pcchMaxPassword);

        /// <summary>
        /// Frees memory allocated by the COM task allocator, such as the prompt's output buffer.
        /// </summary>
        [DllImport("ole32.dll")]
        public static extern void CoTaskMemFree(IntPtr ptr);
    }

}
