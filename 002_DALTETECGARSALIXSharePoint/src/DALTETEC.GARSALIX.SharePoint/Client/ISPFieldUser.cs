namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a person or group field.
    /// </summary>
    public interface ISPFieldUser : ISPField
    {
    }
}
