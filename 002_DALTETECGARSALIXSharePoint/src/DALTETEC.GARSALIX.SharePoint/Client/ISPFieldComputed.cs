namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a computed field.
    /// </summary>
    public interface ISPFieldComputed : ISPField
    {
    }
}
