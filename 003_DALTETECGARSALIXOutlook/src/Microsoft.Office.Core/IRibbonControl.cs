/*
 * Declares the ribbon control interface handed to ribbon callbacks: Id is the control's identifier
 * and Context is the IDispatch object the control sits in, such as an Outlook window.
 */
namespace Microsoft.Office.Core
{
    using Microsoft.Win32;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime;
    using System.Runtime.InteropServices;
    using System.Runtime.Versioning;
    using System.Security.Permissions;
    using AxInterop = System.Runtime.InteropServices;

    [ComImport]
    [Guid("000C0395-0000-0000-C000-000000000046")]
    public interface IRibbonControl
    {
        string Id { [DispId(1)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        object Context { [DispId(2)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
    }

}
