namespace DALTETEC.GARSALIX.Infrastructure.Controls.Animations
{
    /// <summary>
    /// The transform an animation moves its element with.
    /// </summary>
    public enum AnimationTransformType
    {
        /// <summary>
        /// <see cref="System.Windows.UIElement.RenderTransform"/>: no layout pass.
        /// </summary>
        Render,

        /// <summary>
        /// <see cref="System.Windows.FrameworkElement.LayoutTransform"/>.
        /// </summary>
        Layout
    }
}
