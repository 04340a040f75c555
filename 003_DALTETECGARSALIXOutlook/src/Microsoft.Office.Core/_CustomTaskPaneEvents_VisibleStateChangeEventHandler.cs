/*
 * Handler signature for a custom task pane's visibility change; SafeExplorer's
 * TaskPane_VisibleStateChange matches it and reads Visible from its own stored pane.
 */
namespace Microsoft.Office.Core
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime;
    using System.Runtime.InteropServices;
    using System.Runtime.Versioning;
    using System.Security.Permissions;
    using AxInterop = System.Runtime.InteropServices;

    public delegate void _CustomTaskPaneEvents_VisibleStateChangeEventHandler([In, MarshalAs(UnmanagedType.Interface)] CustomTaskPane CustomTaskPaneInst);
}
