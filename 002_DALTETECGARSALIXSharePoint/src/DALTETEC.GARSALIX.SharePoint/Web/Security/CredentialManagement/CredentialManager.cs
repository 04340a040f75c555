/*
 * Obtains a user name and password for a target name, first from the Windows Credential Manager
 * store and then, if needed, from the system credential dialog. It also converts between the
 * native CREDENTIAL record and NetworkCredential. The main PromptForCredentials overload reads the
 * stored generic credential first and shows a dialog only when that record lacks a user name or a
 * secret. The dialog API is chosen by the OS major version. SavePromptCredentialsResult writes a
 * result back to the store under its target name.
 */
using DALTETEC.GARSALIX.SharePoint.Web.Security.CredentialManagement.Native;
using DALTETEC.GARSALIX.Infrastructure.Diagnostics;
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace DALTETEC.GARSALIX.SharePoint.Web.Security.CredentialManagement
{
    /// <summary>An internal static helper class for performing Credential Management operations.</summary>
    internal static class CredentialManager
    {
        /// <summary>
        /// Returns the stored credential when it is complete, and otherwise the dialog's result.
        /// For example, nothing is stored, so validation gives ERROR_NOT_FOUND; the dialog opens,
        /// the user enters a name and password, and NO_ERROR makes that dialog result the return
        /// value. Nothing is saved here; the returned Save flag only reports the checkbox.
        /// </summary>
        internal static PromptForCredentialsResult PromptForCredentials(
            string targetName,
            string host,
            string userName)
        {
            PromptForCredentialsResult result = null;

            PromptForCredentialsResult promptResult = PromptForCredentials(targetName, host, userName, false);
            if (promptResult.Error == CREDUI_ERRORS.NO_ERROR)
            {
                result = promptResult;
            }
            else
            {
                // The store had no usable record, so the dialog is shown, still prefilled with the
                // caller's userName.
                PromptForCredentialsResult promptResult2 = PromptForCredentials(targetName, host, userName, true);
                if (promptResult2.Error == CREDUI_ERRORS.NO_ERROR)
                {
                    result = promptResult2;
                }
                else
                {
                    // Cancel is the only dialog error raised as an exception. Every other error
                    // returns null.
                    if (promptResult2.Error == CREDUI_ERRORS.ERROR_CANCELLED)
                    {
                        throw new System.OperationCanceledException("PromptForCredentials");
                    }

                    result = null;
                }
            }

            return result;
        }

        /// <summary>
        /// With showWindow false, this only reads the store and never prompts. The Error is
        /// NO_ERROR only when both the stored user name and the secret are non-blank.
        /// </summary>
        internal static PromptForCredentialsResult PromptForCredentials(
            string targetName,
            string host,
            string userName,
            bool showWindow)
        {
            if (showWindow)
            {
                //Xp and Vista API have related differences when asking for credentials.

                if (System.Environment.OSVersion.Version.Major >= 6)
                {
                    // Major version 6 or higher uses CredUIPromptForWindowsCredentials, major 5
                    // uses CredUIPromptForCredentials, and any lower version throws
                    // NotSupportedException.
                    return PromptForCredentialsVistaAndUp(targetName, host, userName);
                }
                else if (System.Environment.OSVersion.Version.Major == 5)
                {
                    return PromptForCredentialsXp(targetName, host, userName);
                }
                else
                {
                    throw new System.NotSupportedException("OS Version");
                }
            }
            else
            {
                // If nothing is stored, ReadNativeCredential returns a default record, so
                // validation reports ERROR_NOT_FOUND instead of throwing.
                CREDENTIAL nativeCred = ReadNativeCredential(targetName);
                return new PromptForCredentialsResult()
                {
                    TargetName = targetName,
                    Host = host,
                    UserName = nativeCred.UserName,
                    Credential = nativeCred,
                    Error = CredentialManager.ValidateCredentialData(nativeCred)
                };
            }
        }

#region -- Data conversion ------------------------------

        /// <summary>
        /// Builds a generic credential with enterprise persistence. The blob size is the UTF-16
        /// byte count of the password; for example, "abc" gives 6. A null password makes GetBytes
        /// throw ArgumentNullException.
        /// </summary>
        internal static CREDENTIAL ConvertToNativeCredential(string targetName, string userName, string password)
        {
            return new CREDENTIAL()
                            {
                                TargetName = targetName,
                                UserName = userName,
                                CredentialBlob = password,
                                CredentialBlobSize = (uint)Encoding.Unicode.GetBytes(password).Length,
                                AttributeCount = 0,
                                Attributes = (IntPtr)0,
                                Comment = null,
                                TargetAlias = null,
                                Type = CRED_TYPE.GENERIC,
                                Persist = CRED_PERSIST.ENTERPRISE
                            };
        }

        internal static NetworkCredential ConvertToNetworkCredential(CREDENTIAL credential)
        {
            NetworkCredential networkCredential = null;

            try
            {
                string qualifiedUserName = credential.UserName;

                StringBuilder userName = new StringBuilder(NativeMethods.CREDUI_MAX_USERNAME_LENGTH);
                StringBuilder domain = new StringBuilder(NativeMethods.CREDUI_MAX_DOMAIN_LENGTH);
                // Starts as a failure code, so a skipped or failed native parse leads to the
                // fallback branches.
                CREDUI_ERRORS parseResult = CREDUI_ERRORS.ERROR_NOT_FOUND;
                try
                {
                    // The native parser is tried only for names with a backslash, so a name such
                    // as user1@corp reaches the last branch unchanged.
                    if (qualifiedUserName.Contains("\\"))
                    {
                        parseResult = NativeMethods.CredUIParseUserName(qualifiedUserName, userName, NativeMethods.CREDUI_MAX_USERNAME_LENGTH, domain, NativeMethods.CREDUI_MAX_DOMAIN_LENGTH);
                    }
                }
                catch (System.Exception)
                {
                }

                if (parseResult == CREDUI_ERRORS.NO_ERROR)
                {
                    networkCredential = new NetworkCredential(userName.ToString(), credential.CredentialBlob, domain.ToString());
                }
                else if (qualifiedUserName.Contains("\\"))
                {
                    string splitpattern = @"\";
                    string[] userData = qualifiedUserName.Split(splitpattern.ToCharArray());
                    networkCredential = new NetworkCredential(userData[1], credential.CredentialBlob, userData[0]);
                }
                else
                {
                    networkCredential = new NetworkCredential(credential.UserName, credential.CredentialBlob);
                }
            }
            catch (Exception)
            {
            }

            return networkCredential;
        }

        /// <summary>
        /// Writes the result's CREDENTIAL under its TargetName and returns the success flag from
        /// CredWrite.
        /// </summary>
        internal static bool SavePromptCredentialsResult(PromptForCredentialsResult result)
        {
            return WriteNativeCredential(result.TargetName, result.Credential);
        }

#endregion -- Data conversion ------------------------------

        /// <summary>Reads a credential from the Windows Credential Manager store.</summary>
        /// <param name="targetName">
        /// An application-defined name for the credential. For logon credentials, use the server name, 
        /// for Distributed File System (DFS) logon credentials use "HOST/DFSRoot", 
        /// where "HOST" is the file system's dfs host name, and "DFSRoot" is the DFS root share name.
        /// </param>
        private static CREDENTIAL ReadNativeCredential(string targetName)
        {
            // Returned with all fields at their defaults when CredRead fails, for example when no
            // entry exists for the target.
            CREDENTIAL cred = new CREDENTIAL();
            IntPtr credPtr;

            CRED_TYPE type = CRED_TYPE.GENERIC;
            bool ok = NativeMethods.CredRead(targetName, type, 0, out credPtr);
            // Read immediately after the call, before any other interop can overwrite the thread's
            // last error.
            int error = Marshal.GetLastWin32Error();

            if (ok)
            {
                // The record is copied out while the handle is alive, and the using block disposes
                // the handle right after.
                using (CredentialCriticalHandle credentialHandle = new CredentialCriticalHandle(credPtr))
                {
                    cred = credentialHandle.GetCredential();
                }
            }
            else
            {
                string.Format("ReadCred failed with the error code {0}.", error);
            }
            

            return cred;
        }

        /// <summary>Saves a credential to the credential store. If the credential already exists, it is overwritten.</summary>
        private static bool WriteNativeCredential(string targetName, CREDENTIAL credential)
        {
            CREDENTIAL_NATIVE_WRAPPER cw = CREDENTIAL_NATIVE_WRAPPER.GetNativeCredential(credential);
            bool ok = NativeMethods.CredWrite(ref cw, 0);
            int lastError = Marshal.GetLastWin32Error();

            if (lastError != 0)
            {
                string.Format("CredWrite failed with the error code {0}.", lastError);
            }

            return ok;
        }

        /// <summary>
        /// Shows the Windows credential dialog, prefilled with failedLogin when one is given, and
        /// unpacks the entry into a generic CREDENTIAL. Error holds the dialog's return code.
        /// Credential is set only when the dialog returns NO_ERROR and unpacking succeeds.
        /// </summary>
        private static PromptForCredentialsResult PromptForCredentialsVistaAndUp(string targetName, string host, string failedLogin)
        {
            PromptForCredentialsResult result = new PromptForCredentialsResult()
            {
                TargetName = targetName,
                Host = host,
                UserName = failedLogin
            };

            CREDUI_INFO cui = new CREDUI_INFO();
            cui.pszMessageText = string.Format("Connecting to {0}", host);
            // The message is capped at CREDUI_MAX_MESSAGE_LENGTH characters, so a long host name
            // is cut at the end.
            if (cui.pszMessageText.Length > NativeMethods.CREDUI_MAX_MESSAGE_LENGTH)
            {
                cui.pszMessageText = cui.pszMessageText.Substring(0, NativeMethods.CREDUI_MAX_MESSAGE_LENGTH);
            }
            cui.cbSize = Marshal.SizeOf(cui);

            //Authentication package as return value.
            IntPtr authPackage = IntPtr.Zero;
            //Authentication buffer.
            IntPtr outbuffer = IntPtr.Zero;

            //Resulting authentication buffer output.
            uint outbufferSize = 0;
            bool useSaveBox = false;
            /* in buffer declarations */
            IntPtr inCredBuffer = IntPtr.Zero;
            int inCredBufferSize = 0;

            // Two-call pattern. The first pack call with no buffer reports the needed size in
            // inCredBufferSize, and the second fills the allocated buffer. If packing fails, the
            // dialog opens with no user prefilled.
            if (!string.IsNullOrEmpty(failedLogin))
            {
                NativeMethods.CredPackAuthenticationBuffer(0, failedLogin, string.Empty, inCredBuffer, ref inCredBufferSize);
                if (Marshal.GetLastWin32Error() == (int)CREDUI_ERRORS.ERROR_INSUFFICIENT_BUFFER)
                {
                    inCredBuffer = Marshal.AllocCoTaskMem(inCredBufferSize);
                    if (!NativeMethods.CredPackAuthenticationBuffer(0, failedLogin, string.Empty, inCredBuffer, ref inCredBufferSize))
                    {
                        inCredBuffer = IntPtr.Zero;
                        inCredBufferSize = 0;
                    }
                }
            }

            // GENERIC asks for a plain user name and password, and CHECKBOX shows the save box
            // whose final state is returned in useSaveBox.
            result.Error = NativeMethods.CredUIPromptForWindowsCredentials(ref cui, 0, ref authPackage, inCredBuffer, (uint)inCredBufferSize, out outbuffer, out outbufferSize, ref useSaveBox, CREDUIWIN_FLAGS.GENERIC | CREDUIWIN_FLAGS.CHECKBOX);
            result.Save = useSaveBox;

            // Buffers are sized by the CredUI maximums in UTF-16 characters. The unpack call
            // overwrites each size with the count it wrote.
            uint userNameSize = NativeMethods.CREDUI_MAX_USERNAME_LENGTH;
            uint userPasswordSize = NativeMethods.CREDUI_MAX_PASSWORD_LENGTH;
            uint domainSize = NativeMethods.CREDUI_MAX_DOMAIN_LENGTH;
            IntPtr userName = Marshal.AllocCoTaskMem((int)userNameSize * sizeof(char));
            IntPtr userPassword = Marshal.AllocCoTaskMem((int)userPasswordSize * sizeof(char));
            IntPtr domain = Marshal.AllocCoTaskMem((int)domainSize * sizeof(char));

            if ((result.Error == CREDUI_ERRORS.NO_ERROR) && NativeMethods.CredUnPackAuthenticationBuffer(0, outbuffer, outbufferSize, userName, ref userNameSize, domain, ref domainSize, userPassword, ref userPasswordSize))
            {
                // PtrToStringUni reads exactly the reported number of characters, which may
                // include null terminators. Replace strips every \0 so the stored name and
                // password contain none.
                string readUserName = string.Format("{0}", Marshal.PtrToStringUni(userName, (int)userNameSize));
                string readUserPassword = string.Format("{0}", Marshal.PtrToStringUni(userPassword, (int)userPasswordSize));

                result.Credential = ConvertToNativeCredential(targetName, readUserName.Replace("\0", string.Empty), readUserPassword.Replace("\0", string.Empty));
                result.UserName = readUserName.Replace("\0", string.Empty);
            }

            return result;

        }

        /// <summary>
        /// Shows the CredUIPromptForCredentials dialog, with the user box prefilled from
        /// failedLogin. Unlike the other dialog path, a Credential is built whatever the return
        /// code, so Error must be checked before the credential is used.
        /// </summary>
        private static PromptForCredentialsResult PromptForCredentialsXp(string targetName, string host, string failedLogin)
        {
            PromptForCredentialsResult result = null;

            CREDUI_INFO cui = new CREDUI_INFO();
            cui.cbSize = Marshal.SizeOf(cui);
            StringBuilder userName = new StringBuilder(string.Empty, NativeMethods.CREDUI_MAX_USERNAME_LENGTH);
            StringBuilder userPassword = new StringBuilder(string.Empty, NativeMethods.CREDUI_MAX_PASSWORD_LENGTH);
            cui.hbmBanner = IntPtr.Zero;
            cui.pszCaptionText = "Office 2 SharePoint - Login";
            if (cui.pszCaptionText.Length > NativeMethods.CREDUI_MAX_CAPTION_LENGTH)
            {
                cui.pszCaptionText = cui.pszCaptionText.Substring(0, NativeMethods.CREDUI_MAX_CAPTION_LENGTH);
            }

            cui.pszMessageText = string.Format("Connecting to {0}", host);
            if (cui.pszMessageText.Length > NativeMethods.CREDUI_MAX_MESSAGE_LENGTH)
            {
                cui.pszMessageText = cui.pszMessageText.Substring(0, NativeMethods.CREDUI_MAX_MESSAGE_LENGTH);
            }
            if (!string.IsNullOrWhiteSpace(failedLogin))
            {
                userName.Append(failedLogin);
            }

            int saveBox = 0;
            // SHOW_SAVE_CHECK_BOX returns the checkbox state in saveBox, with 1 mapped to Save =
            // true. GENERIC_CREDENTIALS keeps the entered name as typed rather than as a Windows
            // logon.
            CREDUI_ERRORS credResult = NativeMethods.CredUIPromptForCredentials(ref cui, targetName, IntPtr.Zero, 0, userName, NativeMethods.CREDUI_MAX_USERNAME_LENGTH, userPassword, NativeMethods.CREDUI_MAX_PASSWORD_LENGTH, ref saveBox, CREDUI_FLAGS.SHOW_SAVE_CHECK_BOX | CREDUI_FLAGS.EXPECT_CONFIRMATION | CREDUI_FLAGS.GENERIC_CREDENTIALS);
            
            result = new PromptForCredentialsResult()
            {
                TargetName = targetName,
                Host = host,
                UserName = userName.ToString(),
                Credential = CredentialManager.ConvertToNativeCredential(targetName, userName.ToString(), userPassword.ToString()),
                Error = credResult,                
                Save = (saveBox == 1)
            };

            // Clears the password builder after its text has been copied into the credential.
            userPassword.Remove(0, userPassword.Length);

            return result;

        }

        /// <summary>
        /// A record counts as found only when both UserName and CredentialBlob are non-blank. A
        /// default record with null fields gives ERROR_NOT_FOUND.
        /// </summary>
        private static CREDUI_ERRORS ValidateCredentialData(CREDENTIAL credential)
        {
            if(string.IsNullOrWhiteSpace(credential.UserName) || string.IsNullOrWhiteSpace(credential.CredentialBlob))
            {
                return CREDUI_ERRORS.ERROR_NOT_FOUND;
            }

            return CREDUI_ERRORS.NO_ERROR;
        }
    }
}
