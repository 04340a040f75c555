namespace DALTETEC.GARSALIX.Infrastructure.Composition
{
    /// <summary>
    /// Initializes an application context and sets its views into a container.
    /// </summary>
    public interface IAppContextBootstrapper
    {
        void Run(object container);
    }
}
