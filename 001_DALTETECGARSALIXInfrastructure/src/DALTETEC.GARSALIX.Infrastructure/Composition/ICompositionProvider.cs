namespace DALTETEC.GARSALIX.Infrastructure.Composition
{
    /// <summary>
    /// Registers the parts of one assembly in the container.
    /// </summary>
    public interface ICompositionProvider
    {
        void ComposeParts(ICompositionContainer compositionContainer);

        void OnCompositionComplete(ICompositionContainer compositionContainer);
    }
}
