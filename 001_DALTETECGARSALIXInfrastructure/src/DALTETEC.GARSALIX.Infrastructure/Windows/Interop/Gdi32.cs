using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace DALTETEC.GARSALIX.Infrastructure.Windows.Interop
{
    /// <summary>
    /// GDI32 functions.
    /// </summary>
    public class Gdi32
    {
        /// <summary>
        /// Creates a solid brush of a COLORREF (0x00BBGGRR); dispose the handle to delete the brush.
        /// </summary>
        public static SafeHandle CreateSolidBrush(int color)
        {
            SafeGdiObjectHandle brush = NativeCreateSolidBrush(color);
            if (brush.IsInvalid)
            {
                throw new System.ComponentModel.Win32Exception();
            }

            return brush;
        }

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("gdi32.dll", EntryPoint = "CreateSolidBrush")]
        private static extern SafeGdiObjectHandle NativeCreateSolidBrush(int crColor);

        /// <summary>
        /// A GDI object handle released with DeleteObject.
        /// </summary>
        private sealed class SafeGdiObjectHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            private SafeGdiObjectHandle()
                : base(true)
            {
            }

            protected override bool ReleaseHandle()
            {
                return DeleteObject(handle);
            }
        }
    }
}
