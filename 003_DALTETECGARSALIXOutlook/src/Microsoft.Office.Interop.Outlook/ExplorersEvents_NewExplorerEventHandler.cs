/*
 * Signature for the Explorers collection's NewExplorer event, which passes the newly opened
 * Explorer window as its only argument.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime;
    using System.Runtime.InteropServices;
    using System.Runtime.Versioning;
    using System.Security.Permissions;
    using AxInterop = System.Runtime.InteropServices;

    public delegate void ExplorersEvents_NewExplorerEventHandler([In, MarshalAs(UnmanagedType.Interface)] Explorer Explorer);
}
