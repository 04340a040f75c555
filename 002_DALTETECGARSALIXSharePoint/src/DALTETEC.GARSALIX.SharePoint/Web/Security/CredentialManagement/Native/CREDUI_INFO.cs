namespace DALTETEC.GARSALIX.SharePoint.Web.Security.CredentialManagement.Native
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Caption, message, parent window and banner of a CredUI prompt (wincred.h CREDUI_INFO).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct CREDUI_INFO
    {
        public int cbSize;
        public IntPtr hwndParent;
        public string pszMessageText;
        public string pszCaptionText;
        public IntPtr hbmBanner;
    }
}
