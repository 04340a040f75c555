// Stand-in for the Outlook interop type RemoteItem (Microsoft.Office.Interop.Outlook), declared as a [ComImport] interface compiled into the Outlook assembly;
// only the members this add-in calls.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The RemoteItem object: its members are those of <see cref="_RemoteItem" />.
    /// </summary>
    [ComImport, Guid("00063023-0000-0000-C000-000000000046")]
    public interface RemoteItem : _RemoteItem
    {
    }
}
