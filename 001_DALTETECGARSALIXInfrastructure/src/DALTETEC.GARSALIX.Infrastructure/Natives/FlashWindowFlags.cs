namespace DALTETEC.GARSALIX.Infrastructure.Natives
{
    /// <summary>
    /// Flash status flags of <see cref="FLASHWINFO"/>.
    /// </summary>
    public enum FlashWindowFlags : uint
    {
        /// <summary>Stop flashing; the window returns to its original state.</summary>
        FLASHW_STOP = 0,
        /// <summary>Flash both the window caption and the taskbar button.</summary>
        FLASHW_ALL = 3,
        /// <summary>Flash continuously until FLASHW_STOP is set.</summary>
        FLASHW_TIMER = 4,
    }
}
