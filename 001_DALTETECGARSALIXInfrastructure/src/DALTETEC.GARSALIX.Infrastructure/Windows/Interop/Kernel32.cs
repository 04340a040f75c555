using System.Runtime.InteropServices;

namespace DALTETEC.GARSALIX.Infrastructure.Windows.Interop
{
    /// <summary>
    /// Kernel32 functions.
    /// </summary>
    public class Kernel32
    {
        /// <summary>
        /// The plain kernel32 exports.
        /// </summary>
        public static class Standard
        {
            [DllImport("kernel32.dll")]
            public static extern uint GetCurrentThreadId();
        }
    }
}
