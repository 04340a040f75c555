namespace DALTETEC.GARSALIX.Infrastructure.Core
{
    /// <summary>
    /// The dispose-pattern base under the name and member spelling its subclasses use.
    /// </summary>
    public abstract class Disposable : DisposableObject
    {
        protected override void DisposeManagedResources()
        {
            DisposeManagedResouces();
        }

        protected virtual void DisposeManagedResouces()
        {
        }
    }
}
