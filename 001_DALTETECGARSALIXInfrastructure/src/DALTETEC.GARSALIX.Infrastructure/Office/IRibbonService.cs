namespace DALTETEC.GARSALIX.Infrastructure.Office
{
    /// <summary>
    /// The service behind the add-in's Office ribbon (its XML and callbacks).
    /// </summary>
    public interface IRibbonService
    {
    }
}
