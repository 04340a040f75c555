/*
 * Bit flags for a CredUI prompt. Each member is a single distinct bit, so values combine with
 * bitwise OR and are tested with AND, and the Flags attribute makes ToString list every set name.
 */
namespace DALTETEC.GARSALIX.SharePoint.Web.Security.CredentialManagement.Native
{
    using System;

    /// <summary>
    /// Flags for the <c>CredUIPromptForCredentials</c> function (wincred.h CREDUI_FLAGS_*).
    /// </summary>
    [Flags]
    public enum CREDUI_FLAGS
    {
        INCORRECT_PASSWORD = 0x1,
        /// <summary>
        /// Because each member is a power of two, DO_NOT_PERSIST | SHOW_SAVE_CHECK_BOX gives 0x42,
        /// and both bits can still be read back from that value.
        /// </summary>
        DO_NOT_PERSIST = 0x2,
        REQUEST_ADMINISTRATOR = 0x4,
        EXCLUDE_CERTIFICATES = 0x8,
        REQUIRE_CERTIFICATE = 0x10,
        SHOW_SAVE_CHECK_BOX = 0x40,
        ALWAYS_SHOW_UI = 0x80,
        REQUIRE_SMARTCARD = 0x100,
        PASSWORD_ONLY_OK = 0x200,
        VALIDATE_USERNAME = 0x400,
        COMPLETE_USERNAME = 0x800,
        PERSIST = 0x1000,
        SERVER_CREDENTIAL = 0x4000,
        EXPECT_CONFIRMATION = 0x20000,
        GENERIC_CREDENTIALS = 0x40000,
        USERNAME_TARGET_CREDENTIALS = 0x80000,
        KEEP_USERNAME = 0x100000
    }
}
