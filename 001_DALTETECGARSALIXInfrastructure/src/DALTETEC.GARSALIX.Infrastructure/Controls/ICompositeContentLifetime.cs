namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    /// <summary>
    /// A view shown by the <see cref="CompositeContentContainer"/> that tells whether it is kept for reuse.
    /// </summary>
    public interface ICompositeContentLifetime
    {
        /// <summary>
        /// Gets a value indicating whether the container keeps the view and shows the same instance again for its contract.
        /// </summary>
        bool KeepAlive { get; }
    }
}
