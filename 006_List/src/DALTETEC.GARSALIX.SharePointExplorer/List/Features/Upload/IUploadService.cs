/*
 * Drives uploads into a SharePoint list. LoadItems builds an upload item collection from one of
 * several sources: local file paths, an Outlook folder or items, dragged list items, or OLE files.
 * GetIssues looks for problems of a given issue type, FixIssues takes issues back to act on them,
 * and Upload sends one item. Every method takes the upload context first and a cancellation token
 * last.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using DALTETEC.GARSALIX.Infrastructure.DragDrop.Ole;
using DALTETEC.GARSALIX.Outlook;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Clipboard.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload
{
    public interface IUploadService
    {
        IUploadItemCollection LoadItems(IUploadContext uploadContext, StringCollection fileList, CancellationToken cancellationToken);
        IUploadItemCollection LoadItems(IUploadContext uploadContext, OutlookFolderInfo outlookFolder, CancellationToken cancellationToken);
        IUploadItemCollection LoadItems(IUploadContext uploadContext, OutlookItemInfoCollection outlookItemInfos, CancellationToken cancellationToken);
        IUploadItemCollection LoadItems(IUploadContext uploadContext, ClipboardDocumentList listItemsDragData, CancellationToken cancellationToken);
        IUploadItemCollection LoadItems(IUploadContext uploadContext, List<OleFile> oleFiles, CancellationToken cancellationToken);

        IUploadIssueCollection GetIssues(IUploadContext uploadContext, IUploadItemCollection uploadItems, UploadIssueType issueType, CancellationToken cancellationToken);
        IUploadIssueCollection FixIssues(IUploadContext uploadContext, IUploadItemCollection uploadItems, IUploadIssueCollection issues, CancellationToken cancellationToken);

        /// <summary>
        /// Works on a single upload item, so a caller uploading many items calls it once per item.
        /// </summary>
        void Upload(IUploadContext uploadContext, IUploadItem uploadItem, CancellationToken cancellationToken);

        IUploadItemCollection GetEditableItems(IUploadContext uploadContext, IUploadItemCollection uploadItems, CancellationToken cancellationToken);

        /// <summary>
        /// Two ways to fetch the SharePoint item behind an upload item, by file reference or by id,
        /// each given a set of fields to load.
        /// </summary>
        ISPItem GetSPItemByFileRef(IUploadContext uploadContext, IUploadItem uploadItem, ISPFieldCollection fieldsToLoad, CancellationToken cancellationToken);
        ISPItem GetSPItemById(IUploadContext uploadContext, IUploadItem uploadItem, ISPFieldCollection fieldsToLoad, CancellationToken cancellationToken);
        /// <summary>
        /// Copies properties from one upload item to another, with a flag for checking in the
        /// target item.
        /// </summary>
        void CopyFileProperties(IUploadContext uploadContext, IUploadItem sourceUploadItem, IUploadItem targetUploadItem, Boolean checkInTargetItem, CancellationToken cancellationToken);
        ISPItem CreateSPItemWhenMissing(IUploadContext uploadContext, CancellationToken cancellationToken);
    }
}
