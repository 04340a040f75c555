// Stand-in for the Outlook interop type Folder (Microsoft.Office.Interop.Outlook), declared as a [ComImport] interface compiled into the Outlook assembly;
// only the members this add-in calls. Members without a DispId are bound by name through IDispatch.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The Folder object: its members are those of <see cref="MAPIFolder" />.
    /// </summary>
    [ComImport, Guid("00063006-0000-0000-C000-000000000046")]
    public interface Folder : MAPIFolder
    {
    }
}
