/*
 * One problem found for an upload item, with its type, title, folder flag, whether it is fixed or
 * critical, and the chosen action.
 */
using System;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload
{
    public interface IUploadIssue
    {
        IUploadItem Item { get; set; }
        UploadIssueType Type { get; set; }
        string Title { get; set; }
        bool IsFolderIssue { get; set; }

        bool IsFixed { get; set; }
        bool IsCritical { get; set; }

        UploadIssueAction Action { get; set; }
   }
}
