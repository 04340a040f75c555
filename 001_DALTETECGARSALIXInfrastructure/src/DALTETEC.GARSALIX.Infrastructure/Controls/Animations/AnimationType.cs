namespace DALTETEC.GARSALIX.Infrastructure.Controls.Animations
{
    /// <summary>
    /// The animations the <see cref="AnimationManager"/> can create.
    /// </summary>
    public enum AnimationType
    {
        /// <summary>
        /// No animation.
        /// </summary>
        None,

        /// <summary>
        /// Fade in (<see cref="Fade.FadeIn200Animation"/>).
        /// </summary>
        FadeIn200,

        /// <summary>
        /// Fade out (<see cref="Fade.FadeOut100Animation"/>).
        /// </summary>
        FadeOut100,

        /// <summary>
        /// Slide 20 pixels in from the left (<see cref="Slide.SlideRightIn20Animation"/>).
        /// </summary>
        SlideRightIn20,

        /// <summary>
        /// Slide 20 pixels up and out (<see cref="Slide.SlideUpOut20Animation"/>).
        /// </summary>
        SlideUpOut20
    }
}
