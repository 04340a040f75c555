/*
 * Pairs a download item with a title describing a problem with it.
 */
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download
{
    public interface IDownloadIssue
    {
        IDownloadItem DownloadItem { get; }
        string Title { get; }
    }
}
