using System;
using System.Runtime.InteropServices;

namespace DALTETEC.GARSALIX.Infrastructure.Natives
{
    /// <summary>
    /// Contains the flash status of a window and the number of times it should flash (FlashWindowEx).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FLASHWINFO
    {
        public uint cbSize;
        public IntPtr hwnd;
        public uint dwFlags;
        public uint uCount;
        public uint dwTimeout;
    }
}
