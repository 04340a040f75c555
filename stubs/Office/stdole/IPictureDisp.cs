// Stand-in for stdole.IPictureDisp (OLE Automation), the picture type of Office ribbon images;
// declared as a [ComImport] interface compiled into the Outlook assembly. No member of it is called.
using System.Runtime.InteropServices;

namespace stdole
{
    [ComImport, Guid("7BF80981-BF32-101A-8BBB-00AA00300CAB"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPictureDisp
    {
    }
}
