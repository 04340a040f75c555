namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a workflow status field.
    /// </summary>
    public interface ISPFieldWorkflowStatus : ISPField
    {
    }
}
