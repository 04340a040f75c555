namespace DALTETEC.GARSALIX.Infrastructure.Controls.Animations
{
    /// <summary>
    /// The speed (duration) of an animation.
    /// </summary>
    public enum AnimationSpeed
    {
        /// <summary>
        /// 100 milliseconds.
        /// </summary>
        Fastest,

        /// <summary>
        /// 200 milliseconds.
        /// </summary>
        Faster,

        /// <summary>
        /// 300 milliseconds.
        /// </summary>
        Medium
    }
}
