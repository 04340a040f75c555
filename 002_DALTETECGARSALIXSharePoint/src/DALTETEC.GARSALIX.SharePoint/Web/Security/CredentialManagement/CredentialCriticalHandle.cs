namespace DALTETEC.GARSALIX.SharePoint.Web.Security.CredentialManagement
{
    using DALTETEC.GARSALIX.SharePoint.Web.Security.CredentialManagement.Native;
    using System;
    using System.Runtime.ConstrainedExecution;

    /// <summary>
    /// Owns a native credential buffer. Zero and -1 count as invalid, and ReleaseHandle frees the
    /// buffer with CredFree.
    /// </summary>
    public class CredentialCriticalHandle : Microsoft.Win32.SafeHandles.CriticalHandleZeroOrMinusOneIsInvalid
    {
        // Set the handle.
        public CredentialCriticalHandle(IntPtr preexistingHandle)
        {
            SetHandle(preexistingHandle);
        }

        // Create a CREDENTIAL struct for the handle.
        public CREDENTIAL GetCredential()
        {
            if (!IsInvalid)
            {
                // Get the Credential from the mem location.
                CREDENTIAL_NATIVE_WRAPPER NativeCredential = (CREDENTIAL_NATIVE_WRAPPER)System.Runtime.InteropServices.Marshal.PtrToStructure(handle, typeof(CREDENTIAL_NATIVE_WRAPPER));

                // Create a managed Credential type and fill it with data from the native counterpart.
                CREDENTIAL Cred = new CREDENTIAL();
                Cred.CredentialBlobSize = NativeCredential.CredentialBlobSize;
                // CredentialBlobSize is in bytes and the blob is read as UTF-16, so 10 bytes give
                // 5 characters. With an odd size the last byte is dropped.
                Cred.CredentialBlob = System.Runtime.InteropServices.Marshal.PtrToStringUni(NativeCredential.CredentialBlob, (int)NativeCredential.CredentialBlobSize / 2);
                Cred.UserName = System.Runtime.InteropServices.Marshal.PtrToStringUni(NativeCredential.UserName);
                Cred.TargetName = System.Runtime.InteropServices.Marshal.PtrToStringUni(NativeCredential.TargetName);
                Cred.TargetAlias = System.Runtime.InteropServices.Marshal.PtrToStringUni(NativeCredential.TargetAlias);
                Cred.Type = NativeCredential.Type;
                Cred.Flags = NativeCredential.Flags;
                Cred.Persist = (CRED_PERSIST)NativeCredential.Persist;

                return Cred;
            }
            else
            {
                // Reading through an invalid or already released handle always throws.
                throw new InvalidOperationException("Invalid CriticalHandle!");
            }
        }

        // Release the native credential buffer with CredFree.
        override protected bool ReleaseHandle()
        {
            // If the handle was set, free it. Return success.
            if (!IsInvalid)
            {
                NativeMethods.CredFree(handle);
                // Mark the handle as invalid for future users.
                SetHandleAsInvalid();
                return true;
            }
            // Return false. 
            return false;
        }
    }
}
