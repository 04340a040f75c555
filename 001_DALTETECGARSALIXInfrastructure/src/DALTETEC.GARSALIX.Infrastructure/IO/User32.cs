/*
 * Declares the Win32 DestroyIcon import, which frees an icon handle.
 */
using System;
using System.Runtime.InteropServices;

namespace DALTETEC.GARSALIX.Infrastructure.IO
{
    public class User32
    {
        [DllImport("User32.dll")]
        public extern static int DestroyIcon(IntPtr hIcon);
    }
}
