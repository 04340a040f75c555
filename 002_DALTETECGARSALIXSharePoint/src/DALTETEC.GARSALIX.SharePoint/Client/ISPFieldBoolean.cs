namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a yes/no field.
    /// </summary>
    public interface ISPFieldBoolean : ISPField
    {
    }
}
