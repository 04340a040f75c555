/*
 * The three versioning operations a context can request.
 */
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning
{
    public enum VersioningMode
    {
        CheckOut,
        CheckIn,
        DiscardCheckOut
    }
}
