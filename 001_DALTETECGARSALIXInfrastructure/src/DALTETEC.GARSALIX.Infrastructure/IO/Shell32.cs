using System.Runtime.InteropServices;

namespace DALTETEC.GARSALIX.Infrastructure.IO
{
    /// <summary>
    /// Constant values and the struct layout must match the Windows shell definitions exactly.
    /// </summary>
    internal class Shell32
    {
        public const int FILE_ATTRIBUTE_NORMAL = 0x80;
        public const int SHGFI_ICON = 0x000000100;     // get icon
        public const int SHGFI_SMALLICON = 0x000000001; // get small icon
        /// <summary>
        /// Zero is the default size, so leaving bit 0 clear requests the large icon.
        /// </summary>
        public const int SHGFI_LARGEICON = 0x000000000; // get large icon
        public const int SHGFI_OPENICON = 0x000000002; // get open icon
        public const int FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
        public const int SHGFI_USEFILEATTRIBUTES = 0x000000010;

        /// <summary>
        /// Field order and sizes must match the native SHFILEINFO, because the struct size is
        /// passed as cbFileInfo.
        /// </summary>
        public struct SHFILEINFO
        {
            public int hIcon;                        // out: icon
            public int iIcon;     // out: icon index
            public int dwAttributes;                     // out: SFGAO_ flags
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szDisplayName;                 // out: display name (or path)
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;                    // out: type name
        }

        
        [DllImport("shell32.dll")]
        public static extern int SHGetFileInfo(
            string pszPath,
            int dwFileAttributes,
            [MarshalAs(UnmanagedType.Struct)] ref SHFILEINFO psfi,
            int cbFileInfo,
            uint uFlags
            );

        /// <summary>
        /// Also used as the SizeConst of szDisplayName.
        /// </summary>
        public const int MAX_PATH = 260;
    }
}
