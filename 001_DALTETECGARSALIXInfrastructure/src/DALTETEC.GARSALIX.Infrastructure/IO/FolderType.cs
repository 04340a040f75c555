namespace DALTETEC.GARSALIX.Infrastructure.IO
{
    /// <summary>
    /// The state of a folder whose shell icon is asked for.
    /// </summary>
    public enum FolderType
    {
        /// <summary>
        /// A closed folder.
        /// </summary>
        Closed,

        /// <summary>
        /// An open folder.
        /// </summary>
        Open
    }
}
