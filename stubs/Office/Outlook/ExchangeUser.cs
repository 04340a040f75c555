// Stand-in for the Outlook interop type ExchangeUser (Microsoft.Office.Interop.Outlook), declared as a [ComImport] interface compiled into the Outlook assembly;
// only the members this add-in calls. Members without a DispId are bound by name through IDispatch.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport, Guid("000630C9-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _ExchangeUser
    {
        string PrimarySmtpAddress { [return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    /// <summary>
    /// The Exchange user behind an address entry: its members are those of <see cref="_ExchangeUser" />.
    /// </summary>
    [ComImport, Guid("000630C9-0000-0000-C000-000000000046")]
    public interface ExchangeUser : _ExchangeUser
    {
    }
}
