// Stand-in for the Outlook interop enum OlSaveAsType (Microsoft.Office.Interop.Outlook); only the values this add-in uses.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlSaveAsType
    {
        olHTML = 5,
        olVCard = 6,
        olMSGUnicode = 9,
    }
}
