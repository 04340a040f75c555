/*
 * Declares the dispatch-only Office contact card interface, whose single member Show displays a
 * card near a screen rectangle in the chosen MsoContactCardStyle; ShowWithDelay is false when
 * omitted.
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
    [Guid("000C03F1-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ContactCard : _IMsoDispObj
    {
        [DispId(2)]
        void Show([In] MsoContactCardStyle CardStyle, [In] int RectangleLeft, [In] int RectangleRight, [In] int RectangleTop, [In] int RectangleBottom, [In] int HorizontalPosition, [In, Optional, DefaultParameterValue(false)] bool ShowWithDelay);
    }
}
