/*
 * Declares the Office factory interface for custom task panes: CreateCTP takes a control
 * identifier string, a title and an optional parent window, and returns the new CustomTaskPane.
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
    [Guid("000C033D-0000-0000-C000-000000000046")]
    public interface ICTPFactory
    {
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CustomTaskPane CreateCTP([In, MarshalAs(UnmanagedType.BStr)] string CTPAxID, [In, MarshalAs(UnmanagedType.BStr)] string CTPTitle, [In, Optional, MarshalAs(UnmanagedType.Struct)] object CTPParentWindow);
    }
}
