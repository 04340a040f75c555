namespace DALTETEC.GARSALIX.Infrastructure.Composition
{
    /// <summary>
    /// Hands out the current service locator.
    /// </summary>
    public delegate IServiceLocator ServiceLocatorProvider();
}
