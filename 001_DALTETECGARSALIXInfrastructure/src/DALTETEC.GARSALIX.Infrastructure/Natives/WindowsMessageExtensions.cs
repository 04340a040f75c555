namespace DALTETEC.GARSALIX.Infrastructure.Natives
{
    /// <summary>
    /// Helpers to build window message parameters.
    /// </summary>
    public static class WindowsMessageExtensions
    {
        /// <summary>
        /// Packs two 16-bit values into a 32-bit message parameter (MAKELONG: low word first).
        /// </summary>
        public static int MakeLong(short low, short high)
        {
            return (high << 16) | (low & 0xFFFF);
        }
    }
}
