// Stand-in for the Outlook interop type SharingItem (Microsoft.Office.Interop.Outlook), declared as a [ComImport] interface compiled into the Outlook assembly;
// only the members this add-in calls.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The SharingItem object: its members are those of <see cref="_SharingItem" />.
    /// </summary>
    [ComImport, Guid("0006302F-0000-0000-C000-000000000046")]
    public interface SharingItem : _SharingItem
    {
    }
}
