using System.Runtime.InteropServices;

namespace DALTETEC.GARSALIX.Infrastructure.DragDrop.Native
{
    /// <summary>
    /// Head of the shell's FILEGROUPDESCRIPTOR clipboard format: the count of the FILEDESCRIPTOR records that follow it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FILEGROUPDESCRIPTOR
    {
        /// <summary>
        /// Number of file descriptors.
        /// </summary>
        public uint cItems;
    }
}
