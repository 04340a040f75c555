namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a rating scale (grid choice) field.
    /// </summary>
    public interface ISPFieldRatingScale : ISPField
    {
    }
}
