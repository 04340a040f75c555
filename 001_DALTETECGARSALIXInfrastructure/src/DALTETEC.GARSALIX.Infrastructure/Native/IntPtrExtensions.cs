using System;

namespace DALTETEC.GARSALIX.Infrastructure.Native
{
    /// <summary>
    /// Helpers to read window message parameters.
    /// </summary>
    public static class IntPtrExtensions
    {
        /// <summary>
        /// Gets the low-order word of a message parameter (LOWORD).
        /// </summary>
        public static int LoWord(this IntPtr value)
        {
            return unchecked((int)(value.ToInt64() & 0xFFFF));
        }
    }
}
