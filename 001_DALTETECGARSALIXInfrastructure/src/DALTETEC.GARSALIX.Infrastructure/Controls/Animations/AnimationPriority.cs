namespace DALTETEC.GARSALIX.Infrastructure.Controls.Animations
{
    /// <summary>
    /// How much an animation matters: low priority animations are left out where rendering is not hardware accelerated.
    /// </summary>
    public enum AnimationPriority
    {
        /// <summary>
        /// Decoration only.
        /// </summary>
        Low,

        /// <summary>
        /// Helps the user to follow a change.
        /// </summary>
        Medium
    }
}
