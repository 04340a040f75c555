using System.Runtime.InteropServices;

namespace DALTETEC.GARSALIX.Infrastructure.Windows.Interop.DocObj
{
    /// <summary>
    /// OLECMD (docobj.h): a command identifier and the flags its target reports for it.
    /// A class, so that it is marshalled by reference as the native OLECMD pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class OLECMD
    {
        public int cmdID;
        public int cmdf;
    }
}
