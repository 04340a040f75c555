using System;

namespace DALTETEC.GARSALIX.SharePoint.Web.Security.CredentialManagement.Native
{
  /// <summary>
  /// Flags for the <c>CredUIPromptForWindowsCredentials</c> function.
  /// </summary>
  [Flags]
  public enum CREDUIWIN_FLAGS : int
  {
    /// <summary>
    /// <para>
    /// The caller is requesting that the credential provider return the user name and password in plain text.
    /// This value cannot be combined with <see cref="SECURE_PROMPT"/>.
    /// </para>
    /// </summary>
    GENERIC = 0x1,
    /// <summary>
    /// Each value is a single bit, so members combine with bitwise OR; a new member needs an unused
    /// bit.
    /// </summary>
    CHECKBOX = 0x2,
    AUTHPACKAGE_ONLY = 0x10,
    IN_CRED_ONLY = 0x20,
    ENUMERATE_ADMINS = 0x100,
    ENUMERATE_CURRENT_USER = 0x200,
    SECURE_PROMPT = 0x1000,
    PACK_32_WOW = 0x10000000
  }
}
