namespace DALTETEC.GARSALIX.Infrastructure.IO
{
    /// <summary>
    /// The size of a shell icon.
    /// </summary>
    public enum IconSize
    {
        /// <summary>
        /// The large shell icon (32x32 at 96 dpi).
        /// </summary>
        Large,

        /// <summary>
        /// The small shell icon (16x16 at 96 dpi).
        /// </summary>
        SmallIcon
    }
}
