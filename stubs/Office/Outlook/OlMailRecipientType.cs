// Stand-in for the Outlook interop enum OlMailRecipientType (Microsoft.Office.Interop.Outlook); only the values this add-in uses.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlMailRecipientType
    {
        olOriginator = 0,
        olTo = 1,
        olCC = 2,
        olBCC = 3,
    }
}
