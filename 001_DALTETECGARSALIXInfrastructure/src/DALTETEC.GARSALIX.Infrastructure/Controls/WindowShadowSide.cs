namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    /// <summary>
    /// The side of a window that a <see cref="WindowShadowWindow"/> draws.
    /// </summary>
    public enum WindowShadowSide
    {
        Left,
        Top,
        Right,
        Bottom
    }
}
