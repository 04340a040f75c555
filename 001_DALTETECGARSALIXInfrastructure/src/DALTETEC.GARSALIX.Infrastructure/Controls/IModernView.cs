namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    /// <summary>
    /// A view shown by the <see cref="ModernViewHost"/>.
    /// </summary>
    public interface IModernView
    {
        /// <summary>
        /// Gets a value indicating whether the host keeps the view (hidden) when another view is shown.
        /// </summary>
        bool KeepAlive { get; }
    }
}
