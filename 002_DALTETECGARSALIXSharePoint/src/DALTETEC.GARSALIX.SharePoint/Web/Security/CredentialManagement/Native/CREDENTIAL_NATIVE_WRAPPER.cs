/*
 * Mirrors a native credential record with sequential layout and Unicode strings. It builds one
 * from a CREDENTIAL by fixing the type, persistence and empty fields, then copying the strings
 * into unmanaged memory.
 */
namespace DALTETEC.GARSALIX.SharePoint.Web.Security.CredentialManagement.Native
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct CREDENTIAL_NATIVE_WRAPPER
    {
        public uint Flags;
        public CRED_TYPE Type;
        public IntPtr TargetName;
        public IntPtr Comment;
        public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
        public uint CredentialBlobSize;
        public IntPtr CredentialBlob;
        public uint Persist;
        public uint AttributeCount;
        public IntPtr Attributes;
        public IntPtr TargetAlias;
        public IntPtr UserName;

        internal static CREDENTIAL_NATIVE_WRAPPER GetNativeCredential(CREDENTIAL cred)
        {
            var ret = new CREDENTIAL_NATIVE_WRAPPER();

            ret.AttributeCount = 0;
            ret.Attributes = IntPtr.Zero;
            ret.Comment = IntPtr.Zero;
            ret.TargetAlias = IntPtr.Zero;
            ret.Type = CRED_TYPE.GENERIC;
            ret.Persist = (uint)CRED_PERSIST.ENTERPRISE;

            // The size is copied from the source record, not computed from the copied blob string.
            ret.CredentialBlobSize = cred.CredentialBlobSize;
            // Each StringToCoTaskMemUni call allocates unmanaged memory that the returned struct
            // only points to; the holder must release TargetName, CredentialBlob and UserName with
            // Marshal.FreeCoTaskMem after use.
            ret.TargetName = Marshal.StringToCoTaskMemUni(cred.TargetName);
            ret.CredentialBlob = Marshal.StringToCoTaskMemUni(cred.CredentialBlob);
            ret.UserName = Marshal.StringToCoTaskMemUni(cred.UserName);

            return ret;
        }
    }
}
