using System;
using System.Runtime.InteropServices;

namespace DALTETEC.GARSALIX.Infrastructure.Windows.Interop
{
    /// <summary>
    /// Advapi32 functions. The members of <see cref="Standard"/> are the plain exports.
    /// </summary>
    public class Advapi32
    {
        /// <summary>
        /// The plain advapi32 exports.
        /// </summary>
        public static class Standard
        {
            /// <summary>
            /// Maps a predefined registry key (e.g. HKEY_CURRENT_USER) to another open key for the calling process;
            /// passing <see cref="IntPtr.Zero"/> as <paramref name="hNewHKey"/> restores the default mapping.
            /// Returns ERROR_SUCCESS (0) or a Win32 error code.
            /// </summary>
            [DllImport("advapi32.dll")]
            public static extern int RegOverridePredefKey(IntPtr hKey, IntPtr hNewHKey);
        }
    }
}
