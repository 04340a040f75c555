namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    /// <summary>
    /// Where a <see cref="Flyout"/> opens relative to its placement target.
    /// </summary>
    public enum FlyoutPopupPlacement
    {
        /// <summary>
        /// Below the target, centered.
        /// </summary>
        BottomCenter,

        /// <summary>
        /// Below the target, left aligned.
        /// </summary>
        BottomLeft,

        /// <summary>
        /// Below the target, right aligned.
        /// </summary>
        BottomRight,

        /// <summary>
        /// Above the target, right aligned.
        /// </summary>
        TopRight,

        /// <summary>
        /// Right of the target, top aligned.
        /// </summary>
        RightTop
    }
}
