namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    /// <summary>
    /// A page shown by the <see cref="ModernPageViewHost"/>.
    /// </summary>
    public interface IModernPageView
    {
        /// <summary>
        /// Gets the position of the page: the host slides forward to a higher index and back to a lower one.
        /// </summary>
        int Index { get; }

        /// <summary>
        /// Gets the title of the page.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Gets a value indicating whether the host keeps the page when another page is shown.
        /// </summary>
        bool KeepAlive { get; }
    }
}
