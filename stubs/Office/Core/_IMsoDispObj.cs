// Stand-in for the Office interop type _IMsoDispObj (Microsoft.Office.Core), the base of ContactCard;
// declared as a [ComImport] interface compiled into the Outlook assembly. No member of it is called.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    [ComImport, Guid("000C0300-0000-0000-C000-000000000046")]
    public interface _IMsoDispObj
    {
    }
}
