/*
 * Collection of upload issues that can also be read and replaced by index.
 */
using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload
{
    public interface IUploadIssueCollection : ICollection<IUploadIssue>
    {
        IUploadIssue this[int index] { get; set; }
    }
}
