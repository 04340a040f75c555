/*
 * Declares a dispatch-only view of an Outlook address entry: its address and address type as
 * strings, a free/busy lookup, resolution to a contact or Exchange user, the kind of user it is,
 * and MAPI property access. It also defines the enum that names those user kinds.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using Microsoft.Win32;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime;
    using System.Runtime.InteropServices;
    using System.Runtime.Versioning;
    using System.Security.Permissions;
    using AxInterop = System.Runtime.InteropServices;

    [ComImport, Guid("0006304B-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface AddressEntry
    {
        string Address { [DispId(12291)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(12291)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        string Type { [DispId(12290)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(12290)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// Returns one character per MinPerChar-minute slot counted from Start; for example,
        /// MinPerChar 30 makes each character cover half an hour. CompleteFormat is optional.
        /// </summary>
        [DispId(774)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetFreeBusy([In] DateTime Start, [In] int MinPerChar, [In, Optional, MarshalAs(UnmanagedType.Struct)] object CompleteFormat);

        /// <summary>
        /// GetContact and GetExchangeUser only yield an object when the entry is of the matching
        /// kind, so check AddressEntryUserType before calling them.
        /// </summary>
        [DispId(64240)] [return: MarshalAs(UnmanagedType.Interface)]
        ContactItem GetContact();

        [DispId(64241)] [return: MarshalAs(UnmanagedType.Interface)]
        ExchangeUser GetExchangeUser();

        OlAddressEntryUserType AddressEntryUserType { [DispId(64242)] get; }

        PropertyAccessor PropertyAccessor { [DispId(0xfafd)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
    
    /// <summary>
    /// Specifies the type of user represented by the AddressEntry object.
    /// </summary>
    public enum OlAddressEntryUserType
    {
        /// <summary>
        /// Values are grouped rather than contiguous: Exchange kinds are 0 to 5, Outlook contact
        /// kinds 10 and 11, LDAP 20, SMTP 30 and other 40. They cannot be used as array indexes.
        /// </summary>
        olExchangeUserAddressEntry = 0, // 0x00000000
        olExchangeDistributionListAddressEntry = 1, // 0x00000001
        olExchangePublicFolderAddressEntry = 2, // 0x00000002
        olExchangeAgentAddressEntry = 3, // 0x00000003
        olExchangeOrganizationAddressEntry = 4, // 0x00000004
        olExchangeRemoteUserAddressEntry = 5, // 0x00000005
        olOutlookContactAddressEntry = 10, // 0x0000000A
        olOutlookDistributionListAddressEntry = 11, // 0x0000000B
        olLdapAddressEntry = 20, // 0x00000014
        olSmtpAddressEntry = 30, // 0x0000001E
        olOtherAddressEntry = 40, // 0x00000028
    }
}
