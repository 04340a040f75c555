// Stand-in for the Outlook interop type Inspector (Microsoft.Office.Interop.Outlook), declared as a [ComImport] interface compiled into the Outlook assembly;
// only the members this add-in calls. Members without a DispId are bound by name through IDispatch.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport, Guid("00063005-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _Inspector
    {
        OlEditorType EditorType { get; }

        void Display([In, Optional, MarshalAs(UnmanagedType.Struct)] object Modal);
    }

    /// <summary>
    /// The window an item is shown in: its members are those of <see cref="_Inspector" />.
    /// </summary>
    [ComImport, Guid("00063005-0000-0000-C000-000000000046")]
    public interface Inspector : _Inspector
    {
    }
}
