namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a calculated field.
    /// </summary>
    public interface ISPFieldCalculated : ISPField
    {
    }
}
