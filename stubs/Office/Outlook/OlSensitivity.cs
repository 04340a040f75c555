// Stand-in for the Outlook interop enum OlSensitivity (Microsoft.Office.Interop.Outlook); only the values this add-in uses.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlSensitivity
    {
        olNormal = 0,
        olPersonal = 1,
        olPrivate = 2,
        olConfidential = 3,
    }
}
