// Stand-in for the Outlook interop enum OlItemType (Microsoft.Office.Interop.Outlook); only the values this add-in uses.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem = 0,
    }
}
