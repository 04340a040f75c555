namespace DALTETEC.GARSALIX.Infrastructure.Logging
{
    /// <summary>
    /// The priority of a log entry.
    /// </summary>
    public enum Priority
    {
        None,
        Low,
        Medium,
        High,
        Highest
    }
}
