namespace DALTETEC.GARSALIX.SharePoint.Web.Security.CredentialManagement.Native
{
    using System;

    /// <summary>
    /// Managed form of a Windows Credential Manager entry (the strings of <see cref="CREDENTIAL_NATIVE_WRAPPER"/>).
    /// </summary>
    public struct CREDENTIAL
    {
        public uint Flags;
        public CRED_TYPE Type;
        public string TargetName;
        public string Comment;
        public uint CredentialBlobSize;
        public string CredentialBlob;
        public CRED_PERSIST Persist;
        public uint AttributeCount;
        public IntPtr Attributes;
        public string TargetAlias;
        public string UserName;
    }
}
