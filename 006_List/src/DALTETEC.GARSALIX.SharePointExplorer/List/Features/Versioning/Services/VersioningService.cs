/*
 * Loads version information for list items and checks them in, out or discards a checkout through
 * the list service. LoadItems fetches the version number and comment from the server only for the
 * first item of a multi-item check-in, and gives every other item empty values, so the first item
 * can serve as the source whose comment and version kind are applied to the others through
 * CheckIn. Every method checks the cancellation token before and after server calls, so a
 * cancelled token surfaces as an OperationCanceledException rather than a result.
 */
using System;
using System.Collections.Generic;

using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Infrastructure.Threading;
using DALTETEC.GARSALIX.Infrastructure.IO;
using DALTETEC.GARSALIX.Infrastructure.Diagnostics;

using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Models;
using System.Threading;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Services;


namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Services
{
    public class VersioningService : IVersioningService
    {
        public VersioningService(ISPListService spListService)
        {
            this.SPListService = spListService;
        }

        public ISPListService SPListService { get; private set; }

        public IVersioningItemCollection LoadItems(IVersioningContext versioningContext, CancellationToken cancellationToken)
        {
            VersioningItemCollection versioningItems = new VersioningItemCollection();

            // Items keep the order of the context's SPItems, so the loaded source item is always
            // at index 0.
            for (int i = 0; i < versioningContext.SPItems.Count; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                ISPItem spItem = versioningContext.SPItems[i];

                IVersioningItem versioningItem = null;
                // A single item, or any mode other than CheckIn, makes no server call at all.
                if (i == 0 && versioningContext.Mode == VersioningMode.CheckIn && versioningContext.SPItems.Count > 1)
                {
                    versioningItem = LoadItem(versioningContext, spItem, cancellationToken);
                }
                else
                {
                    versioningItem = new VersioningItem(spItem, String.Empty, String.Empty);
                }

                if (versioningItem != null)
                {
                    versioningItems.Add(versioningItem);
                }
            }

            cancellationToken.ThrowIfCancellationRequested();

            return versioningItems;
        }

        /// <summary>
        /// Reloads the item by FileRef with all list fields and reads its version and check-in
        /// comment; the list must have fields with internal names "_UIVersionString" and
        /// "_CheckinComment".
        /// </summary>
        public IVersioningItem LoadItem(IVersioningContext versioningContext, ISPItem spItem, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            IVersioningItem versioningItem = null;

            ISPList spList = versioningContext.SPList;
            ISPField spVersionField = versioningContext.SPList.Fields["_UIVersionString"];
            ISPField spCheckinCommentField = versioningContext.SPList.Fields["_CheckinComment"];

            ISPItem spItemVersion = SPListService.LoadItem(versioningContext.SPList, spItem.FileRef, spList.Fields, cancellationToken);

            string versionNumber = String.Empty;
            // The version is read through the field's display value, so the stored text form is
            // used.
            object spVersionNumber = spVersionField.GetDisplayValue(versioningContext.SPList, null, spItemVersion, spItemVersion[spVersionField.InternalName]);
            if (spVersionNumber != null)
            {
                versionNumber = spVersionNumber.ToString();
            }

            string versionComment = String.Empty;
            object spVersionComment = spItemVersion[spCheckinCommentField.InternalName];
            if (spVersionComment != null)
            {
                // The stored comment can start with the item's id and ";#"; for item 12 the text
                // "12;#Fixed typo" becomes "Fixed typo". Other comments are kept as they are.
                string prefixToRemove = String.Format("{0};#", spItemVersion.Id);
                versionComment = spVersionComment.ToString();
                if (versionComment.StartsWith(prefixToRemove, StringComparison.InvariantCultureIgnoreCase) == true)
                {
                    versionComment = versionComment.Remove(0, prefixToRemove.Length);
                }
            }

            versioningItem = new VersioningItem(spItemVersion, versionNumber, versionComment);

            cancellationToken.ThrowIfCancellationRequested();

            return versioningItem;
        }

        /// <summary>
        /// Checks in versioningItem with the comment of sourceItem and a check-in kind taken from
        /// the source version. A target that is not checked out counts as success without a server
        /// call. If the source item is checked out, the target is checked out again afterwards, and
        /// the result is true only when both steps succeed.
        /// </summary>
        public bool CheckIn(IVersioningContext versioningContext, IVersioningItem versioningItem, IVersioningItem sourceItem, CancellationToken cancellationToken)
        {
            bool isSuccess = false;

            if (versioningItem.SPItem.CheckedOut)
            {
                string comment = sourceItem.VersionComment;
                string checkinType = "1"; // 1 - major, 0 - minor, 2 - overwrite

                // The source version must have at least major and minor parts; "2.1" has minor 1
                // and selects minor check-in "0", while "3.0" keeps major "1". An empty or
                // one-part string makes the Version constructor throw.
                Version version = new Version(sourceItem.VersionNumber);
                if (version.Minor != 0)
                {
                    checkinType = "0";
                }

                cancellationToken.ThrowIfCancellationRequested();
                isSuccess = SPListService.CheckInFile(versioningContext.SPList, versioningItem.SPItem, comment, checkinType, cancellationToken);
            }
            else
            {
                isSuccess = true;
            }

            cancellationToken.ThrowIfCancellationRequested();
            if (sourceItem.SPItem.CheckedOut)
            {
                // CheckOut is called first and then combined with isSuccess, so the checkout is
                // attempted even after a failed check-in.
                isSuccess = CheckOut(versioningContext, versioningItem, cancellationToken) && isSuccess;
            }

            cancellationToken.ThrowIfCancellationRequested();

            return isSuccess;
        }

        public bool CheckOut(IVersioningContext versioningContext, IVersioningItem versioningItem, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Check-out uses the file's absolute URL built from the web URL, whereas
            // DiscardCheckOut passes the item itself.
            return SPListService.CheckOutFile(versioningContext.SPList, BuldFileUri(versioningContext, versioningItem).ToString(), false, cancellationToken);
        }

        public bool DiscardCheckOut(IVersioningContext versioningContext, IVersioningItem versioningItem, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return SPListService.UndoCheckOutFile(versioningContext.SPList, versioningItem.SPItem, cancellationToken);
        }

        private Uri BuldFileUri(IVersioningContext versioningContext, IVersioningItem versioningItem)
        {
            return new Uri(new Uri(versioningContext.SPList.ParentWebUrl), String.Format("/{0}", versioningItem.SPItem.FileRef));
        }

        private IVersioningItemCollection LoadItemsInternal(IVersioningContext versioningContext, ISPItemCollection spItems, CancellationToken cancellationToken)
        {
            return new VersioningItemCollection();
        }
    }
}
