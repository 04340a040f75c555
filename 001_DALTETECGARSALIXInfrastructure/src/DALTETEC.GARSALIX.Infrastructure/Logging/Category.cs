namespace DALTETEC.GARSALIX.Infrastructure.Logging
{
    /// <summary>
    /// The kind of a log entry.
    /// </summary>
    public enum Category
    {
        Debug,
        Info,
        General,
        Warn,
        Error,
        Exception,
        Unexpected
    }
}
