/*
 * Turns local files and folders, Outlook mail and folders, SharePoint files from the clipboard and
 * OLE drag payloads into upload items, checks them for problems, and sends each one to a
 * SharePoint document library or to the attachments of a list item. The LoadItems overloads build
 * the item collection, GetIssues reports one problem type at a time, FixIssues repairs the issues
 * it is given, and Upload transfers one item, setting its ListItem for later use by
 * GetEditableItems and CopyFileProperties. File content goes up by HTTP PUT through
 * WebServiceClient or through the Lists web service, and list changes are sent as CAML Batch XML
 * to UpdateListItems. EnsureUniqueNames renumbers items that share a FileRef after Outlook loads,
 * after the name and path checks, and after FixIssues.
 */
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Services
{
    #region Using Directives

    using System;
    using System.IO;
    using System.Net;
    using System.Linq;
    using System.Xml;
    using System.Text;
    using System.Threading;
    using System.Text.RegularExpressions;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    using Microsoft.Experimental.IO;

    using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Clipboard.Models;
    using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Models;
    using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Utilities;

    using DALTETEC.GARSALIX.Infrastructure.IO;
    using DALTETEC.GARSALIX.Infrastructure.Logging;
    using DALTETEC.GARSALIX.Infrastructure.DragDrop.Ole;
    using DALTETEC.GARSALIX.Infrastructure.Configuration;

    using DALTETEC.GARSALIX.SharePoint;
    using DALTETEC.GARSALIX.SharePoint.Client;
    using DALTETEC.GARSALIX.SharePoint.Client.Models;
    using DALTETEC.GARSALIX.SharePoint.WebServices;
    using DALTETEC.GARSALIX.SharePoint.WebServices.Lists;

    using DALTETEC.GARSALIX.Outlook;
    using ConfigurationProvider = DALTETEC.GARSALIX.SharePointExplorer.ConfigurationProvider;

    #endregion Using Directives

    public class UploadService : IUploadService
    {
        /// <summary>
        /// Stores the collaborators and resolves the typed ConfigurationProvider once. Every later
        /// setting, such as default names, automatic renaming or mail actions, is read from this
        /// single instance rather than fetched again per call.
        /// </summary>
        public UploadService(IConfigurationService configurationService, IUploadPathUtility uploadPathUtility, ISPListService spListService, IWebServiceLocator webServiceLocator)
        {
            this.ConfigurationService = configurationService;
            this.ConfigurationProvider = configurationService.GetConfigurationProvider<ConfigurationProvider>();

            this.UploadPathUtility = uploadPathUtility;
            this.SPListService = spListService;
            this.WebServiceLocator = webServiceLocator;
        }

        public IConfigurationService ConfigurationService { get; private set; }

        public ConfigurationProvider ConfigurationProvider { get; private set; }

        public ISPListService SPListService { get; private set; }

        public IUploadPathUtility UploadPathUtility { get; private set; }

        public IWebServiceLocator WebServiceLocator { get; private set; }

        #region LoadItems

        /// <summary>
        /// Walks a file-system path depth first. A folder item is added before everything under it,
        /// then all its subfolders, then all its files, and each child points at its parent item.
        /// For C:\A holding folder B and file c.txt, the collection becomes A, B, B's contents,
        /// c.txt. A path that is neither an existing directory nor an existing file adds nothing.
        /// The LongPath types handle paths beyond the classic MAX_PATH length.
        /// </summary>
        private void CreateUploadItemFromFileSystemObject(String fileSystemPath, String rootFolderUrl, IUploadItem parentUploadItem, IUploadItemCollection uploadItems, CancellationToken cancellationToken)
        {
            // Checked once per node, so a cancel stops a large tree between entries rather than
            // after the whole walk.
            cancellationToken.ThrowIfCancellationRequested();
            
            if (LongPathDirectory.Exists(fileSystemPath))
            {
                UploadFolderItem uploadItem = new UploadFolderItem(fileSystemPath, this.ConfigurationProvider.UploadFolderDefaultName, rootFolderUrl, parentUploadItem);
                uploadItems.Add(uploadItem);

                IEnumerable<String> folders = LongPathDirectory.EnumerateDirectories(fileSystemPath);
                foreach (String folder in folders)
                {
                    this.CreateUploadItemFromFileSystemObject(folder, rootFolderUrl, uploadItem, uploadItems, cancellationToken);
                }

                IEnumerable<String> files = LongPathDirectory.EnumerateFiles(fileSystemPath);
                foreach (String file in files)
                {
                    this.CreateUploadItemFromFileSystemObject(file, rootFolderUrl, uploadItem, uploadItems, cancellationToken);
                }
            }
            else if (LongPathFile.Exists(fileSystemPath))
            {
                UploadFileItem uploadItem = new UploadFileItem(fileSystemPath, this.ConfigurationProvider.UploadFileDefaultName, rootFolderUrl, parentUploadItem);
                uploadItems.Add(uploadItem);
            }
        }

        /// <summary>
        /// Queues a clipboard SharePoint file for copying. Only a unique .tmp path in the temp
        /// folder is reserved here. The file is downloaded later by UploadSharePointItem, which
        /// does so only when nothing exists yet at that path.
        /// </summary>
        private void CreateUploadItemFromSharePointItem(String sourceFileRef, WebServiceContract sourceWebServiceContract, String tempFolderPath, String targetFolderUrl, IUploadItemCollection items, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            // A GUID file name keeps the items queued into the shared temp folder from overwriting
            // one another.
            String fileSystemPath = Path.Combine(tempFolderPath, String.Format(@"{0}.tmp", Guid.NewGuid()));
            items.Add(new UploadSharePointItem(sourceFileRef, sourceWebServiceContract, this.ConfigurationProvider.UploadFileDefaultName, targetFolderUrl, fileSystemPath));
        }

        /// <summary>
        /// Writes the OLE payload to a GUID-named temp file at once, because the content arrives
        /// only as a byte array. ExtraData is kept on the item so that UploadFile can tell a
        /// dragged mail message, carrying an OutlookItemInfo, from a plain file.
        /// </summary>
        private void CreateUploadItemFromOleFile(OleFile oleFile, String tempFolderPath, String targetFolderUrl, IUploadItemCollection items, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            String fileSystemPath = Path.Combine(tempFolderPath, String.Format(@"{0}.tmp", Guid.NewGuid()));
            File.WriteAllBytes(fileSystemPath, oleFile.Content);
            items.Add(new UploadFileItem(oleFile.Name, this.ConfigurationProvider.UploadFileDefaultName, targetFolderUrl, fileSystemPath, null) { ExtraData = oleFile.ExtraData });
        }

        /// <summary>
        /// Visits the whole Outlook folder tree before any items are built, calling
        /// GetSubFolderInfos and GetItemInfos on each folder. syncCounter is passed by ref, so one
        /// count runs across the whole recursion. Each time the count passes syncLatency, the walk
        /// resets it and pauses on Monitor.Wait for up to syncTimeout milliseconds. Nothing in this
        /// class pulses syncLocker, so each wait runs its full timeout. Cancellation stops the
        /// descent without throwing.
        /// </summary>
        private void ResolveOutlookFolder(ref OutlookFolderInfo folderInfo, ref Object syncLocker, ref Int32 syncCounter, Int32 syncTimeout, Int32 syncLatency, CancellationToken cancellationToken)
        {
            OutlookFolderInfoCollection folderInfos = folderInfo.GetSubFolderInfos();
            foreach (OutlookFolderInfo subFolderInfo in folderInfos)
            {
                syncCounter++;
                lock (syncLocker)
                {
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        OutlookFolderInfo subFolderInfoTmp = subFolderInfo;
                        this.ResolveOutlookFolder(ref subFolderInfoTmp, ref syncLocker, ref syncCounter, syncTimeout, syncLatency, cancellationToken);
                    }

                    // With the values from LoadItems (latency 5, timeout 100), the sixth subfolder
                    // visited raises the counter to 6, resets it to 0 and pauses about 100 ms.
                    // Monitor locks are reentrant, and Wait releases the lock fully while pausing.
                    if (syncCounter > syncLatency && !cancellationToken.IsCancellationRequested)
                    {
                        syncCounter = 0;
                        Monitor.Wait(syncLocker, syncTimeout);
                    }
                }
            }

            // Called for its effect on folderInfo after the subfolders are done; the returned
            // collection is discarded.
            folderInfo.GetItemInfos();
        }

        /// <summary>
        /// Dispatches on the runtime type of outlookObject. A collection recurses into each member.
        /// A folder adds an UploadOutlookFolderItem and then recurses into its subfolders and
        /// items, with that folder as their parent. A mail item adds an UploadMailItem. Any other
        /// object type adds nothing. Mail names and paths are validated and renamed here, before
        /// the calling LoadItems runs EnsureUniqueNames.
        /// </summary>
        private void CreateUploadItemFromOutlookObject(IUploadContext uploadContext, Object outlookObject, String tempFolderPath, String rootFolderUrl, IUploadItem parentUploadItem, IUploadItemCollection uploadItems, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            if (outlookObject is OutlookFolderInfoCollection)
            {
                OutlookFolderInfoCollection folderInfos = outlookObject as OutlookFolderInfoCollection;

                foreach (OutlookFolderInfo folderInfo in folderInfos)
                {
                    this.CreateUploadItemFromOutlookObject(uploadContext, folderInfo, tempFolderPath, rootFolderUrl, parentUploadItem, uploadItems, cancellationToken);
                }
            }
            else if (outlookObject is OutlookItemInfoCollection)
            {
                OutlookItemInfoCollection itemInfos = outlookObject as OutlookItemInfoCollection;

                foreach (OutlookItemInfo itemInfo in itemInfos)
                {
                    this.CreateUploadItemFromOutlookObject(uploadContext, itemInfo, tempFolderPath, rootFolderUrl, parentUploadItem, uploadItems, cancellationToken);
                }
            }
            else if (outlookObject is OutlookFolderInfo)
            {
                OutlookFolderInfo folderInfo = (OutlookFolderInfo)outlookObject;

                // The Outlook folder's display Name becomes the item name, and this item becomes
                // the parent of everything loaded beneath it.
                UploadOutlookFolderItem uploadItem = new UploadOutlookFolderItem(folderInfo.Name, this.ConfigurationProvider.UploadFolderDefaultName, rootFolderUrl, parentUploadItem);
                uploadItems.Add(uploadItem);

                this.CreateUploadItemFromOutlookObject(uploadContext, folderInfo.GetSubFolderInfos(), tempFolderPath, rootFolderUrl, uploadItem, uploadItems, cancellationToken);
                this.CreateUploadItemFromOutlookObject(uploadContext, folderInfo.GetItemInfos(), tempFolderPath, rootFolderUrl, uploadItem, uploadItems, cancellationToken);
            }
            else if (outlookObject is OutlookItemInfo)
            {
                OutlookItemInfo itemInfo = (OutlookItemInfo)outlookObject;

                // The temp file is named after InstanceId. UploadMail exports the message there
                // only when the file is missing, so an existing file at this path is uploaded as
                // it is.
                String fileSystemPath = Path.Combine(tempFolderPath, String.Format(@"{0}.tmp", itemInfo.InstanceId));
                UploadMailItem uploadItem = new UploadMailItem(itemInfo, this.ConfigurationProvider.UploadMailDefaultName, this.ConfigurationProvider.UploadMailFileNamePrefix, this.ConfigurationProvider.UploadMailFileNameSuffix, rootFolderUrl, fileSystemPath, parentUploadItem);
                
                // Invalid names and paths are repaired straight away with the Rename action
                // instead of being reported to the user. The results of the repair are ignored,
                // and the item is added either way.
                if (!this.UploadPathUtility.ValidateName(uploadContext, uploadItem))
                {
                    UploadIssue uploadIssue = new UploadIssue(uploadItem, UploadIssueType.InvalidName);
                    uploadIssue.Action = UploadIssueAction.Rename;
                    this.FixNameIssue(uploadContext, uploadIssue, cancellationToken);
                }

                if (!this.UploadPathUtility.ValidatePath(uploadContext, uploadItem))
                {
                    UploadIssue uploadIssue = new UploadIssue(uploadItem, UploadIssueType.InvalidPath);
                    uploadIssue.Action = UploadIssueAction.Rename;
                    this.FixPathIssue(uploadContext, uploadIssue, cancellationToken);
                }
                
                uploadItems.Add(uploadItem);
            }
        }

        /// <summary>
        /// For each item, finds the other items with the same FileRef, ignoring case, and raises
        /// their CounterValue by their position plus one. With three items A, B and C sharing a
        /// FileRef, checking A finds [B, C], so C gains 2 and B gains 1 while A keeps its counter.
        /// The scan then moves on to B and C with their new counters. Only CounterValue changes; no
        /// item is removed.
        /// </summary>
        private void EnsureUniqueNames(IUploadContext uploadContext, IUploadItemCollection uploadItems, CancellationToken cancellationToken)
        {
            foreach (IUploadItem uploadItem in uploadItems)
            {
                cancellationToken.ThrowIfCancellationRequested();

                IUploadItemCollection duplicateItems = this.FindDuplicateItemsInCollection(uploadItem, uploadItems, cancellationToken);
                if (duplicateItems != null && duplicateItems.Count > 0)
                {
                    for (Int32 i = duplicateItems.Count - 1; i > -1; i--)
                    {
                        duplicateItems[i].CounterValue = duplicateItems[i].CounterValue + (i + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Compares FileRef, ignoring case, against every other item and skips the source by
        /// reference. Returns null rather than an empty collection when there is no match, so
        /// callers test both null and Count.
        /// </summary>
        private IUploadItemCollection FindDuplicateItemsInCollection(IUploadItem sourceUploadItem, IUploadItemCollection uploadItems, CancellationToken cancellationToken)
        {
            IUploadItemCollection duplicateItems = null;

            foreach (IUploadItem uploadItem in uploadItems)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (!Object.ReferenceEquals(uploadItem, sourceUploadItem))
                {
                    if (uploadItem.FileRef.Equals(sourceUploadItem.FileRef, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (duplicateItems == null)
                        {
                            duplicateItems = new UploadItemCollection();
                        }

                        duplicateItems.Add(uploadItem);
                    }
                }
            }

            return duplicateItems;
        }

        /// <summary>
        /// Returns the SharePoint entries whose FileRef matches one of the given upload items. For
        /// a document library it sends one query with an Or clause per item against the FileRef
        /// field. The query is scoped RecursiveAll under the list's folder, loads only ID and
        /// FileRef, and uses Int32.MaxValue as the row limit to ask for every match. For other
        /// lists it compares the context item's attachments by URL suffix and returns placeholder
        /// SPItems that carry only the matching upload item's FileRef.
        /// </summary>
        private ISPItemCollection FindExistingItemsOnSharePoint(IUploadContext uploadContext, IUploadItemCollection uploadItems, CancellationToken cancellationToken)
        {
            ISPItemCollection spItems = null;

            ISPList spList = uploadContext.SPList;
            if (spList.IsDocumentLibrary)
            {
                SPQuery queryModel = new SPQuery();
                foreach (IUploadItem uploadItem in uploadItems)
                {
                    // Every clause is joined with Or, so a single request covers the whole group.
                    // Callers pass either a group from Split(100) or a one-item collection.
                    queryModel.WhereFields.Add(new SPQueryWhereField
                    {
                        WhereOperator = "Or",
                        Field = spList.Fields["FileRef"],
                        ValueType = "Url",
                        ValueOperator = "Eq",
                        Value = uploadItem.FileRef
                    });
                }

                SPQueryOptions queryOptionsModel = new SPQueryOptions();
                queryOptionsModel.IncludeMandatoryColumns = false;
                // The list's navigation URL, with its leading slash removed, becomes the query
                // folder.
                queryOptionsModel.Folder = this.EnsureFolderUrl(spList.NavigationModel.Url);
                queryOptionsModel.ViewAttributes.Add("Scope", "RecursiveAll");
                
                
                SPFieldCollection fieldList = new SPFieldCollection();
                fieldList.Add(spList.Fields["ID"]);
                fieldList.Add(spList.Fields["FileRef"]);

                spItems = this.SPListService.LoadItems(spList, null, queryModel, queryOptionsModel, fieldList, Int32.MaxValue.ToString(), null, cancellationToken);
            }
            else
            {
                // The context item's attachments are loaded once per call and compared against
                // every upload item.
                ISPAttachmentCollection attachments = this.SPListService.LoadAttachments(uploadContext.SPList, uploadContext.SPItem, cancellationToken);
                spItems = new SPItemCollection();
                foreach (IUploadItem uploadItem in uploadItems)
                {
                    foreach (ISPAttachment attachment in attachments)
                    {
                        if (attachment.Url.EndsWith(uploadItem.FileRef, StringComparison.InvariantCultureIgnoreCase))
                        {
                            spItems.Add(new SPItem { FileRef = uploadItem.FileRef });
                        }
                    }
                }
            }

            return spItems;
        }
        #endregion

        #region GetIssues

        #region GetNameIssues

        /// <summary>
        /// Reports every item whose name fails ValidateName. When automatic removal of invalid
        /// characters is configured, each issue is repaired in place and dropped from the result
        /// once FixNameIssue reports success. Otherwise all issues are returned for the user to
        /// handle. EnsureUniqueNames runs at the end in both cases.
        /// </summary>
        private IUploadIssueCollection GetNameIssues(IUploadContext uploadContext, IUploadItemCollection uploadItems, CancellationToken cancellationToken)
        {
            UploadIssueCollection uploadIssues = new UploadIssueCollection();

            foreach (IUploadItem uploadItem in uploadItems)
            {
                cancellationToken.ThrowIfCancellationRequested();
                
                if (!this.UploadPathUtility.ValidateName(uploadContext, uploadItem))
                {
                    uploadIssues.Add(new UploadIssue(uploadItem, UploadIssueType.InvalidName));
                }
            }

            if (this.ConfigurationProvider.UploadAutomaticallyRemoveInvalidCharactersFromNames)
            {
                // Walks backwards so that removing the current issue does not shift the indexes
                // still to be visited.
                for (Int32 i = (uploadIssues.Count - 1); i > -1; i--)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    IUploadIssue uploadIssue = uploadIssues[i];

                    try
                    {
                        uploadIssue.IsFixed = this.FixNameIssue(uploadContext, uploadIssue, cancellationToken);
                    }
                    catch
                    {
                        // This should never be called really, but something might be wrong in the configuration, so we need to prevent this from blowing up on us
                        uploadIssue.IsCritical = false;
                    }

                    // When the repair threw, IsFixed keeps its earlier value. The issue then stays
                    // in the list, marked non-critical.
                    if (uploadIssue.IsFixed)
                    {
                        uploadIssues.Remove(uploadIssue);
                    }
                }
            }

            // Runs after the repair pass, so the counters reflect any names that FixName changed.
            this.EnsureUniqueNames(uploadContext, uploadItems, cancellationToken);

            return uploadIssues;
        }

        /// <summary>
        /// Lets the path utility repair the name. If the remaining body is blank after trimming, it
        /// falls back to the item's DefaultNameBody and counts that as fixed, even when FixName
        /// returned false. For example, a body of three spaces becomes DefaultNameBody and the
        /// method returns true.
        /// </summary>
        private Boolean FixNameIssue(IUploadContext uploadContext, IUploadIssue uploadIssue, CancellationToken cancellationToken)
        {
            Boolean isFixed = this.UploadPathUtility.FixName(uploadContext, uploadIssue.Item);
            if (String.IsNullOrWhiteSpace(uploadIssue.Item.NameBody.Trim()))
            {
                uploadIssue.Item.NameBody = uploadIssue.Item.DefaultNameBody;
                isFixed = true;
            }

            return isFixed;
        }

        #endregion GetNameIssues

        #region GetPathIssues

        /// <summary>
        /// Follows the same pattern as GetNameIssues, using ValidatePath. It collects the failing
        /// items, repairs them in reverse order when automatic shortening of long names is
        /// configured, drops the issues that were repaired, and then renumbers duplicates.
        /// </summary>
        private IUploadIssueCollection GetPathIssues(IUploadContext uploadContext, IUploadItemCollection uploadItems, CancellationToken cancellationToken)
        {
            UploadIssueCollection uploadIssues = new UploadIssueCollection();

            foreach (IUploadItem uploadItem in uploadItems)
            {
                cancellationToken.ThrowIfCancellationRequested();
                
                if (!this.UploadPathUtility.ValidatePath(uploadContext, uploadItem))
                {
                    uploadIssues.Add(new UploadIssue(uploadItem, UploadIssueType.InvalidPath));
                }
            }

            if (this.ConfigurationProvider.UploadAutomaticallyShortenLongNames)
            {
                for (Int32 i = (uploadIssues.Count - 1); i > -1; i--)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    IUploadIssue uploadIssue = uploadIssues[i];
                    
                    try
                    {
                        uploadIssue.IsFixed = this.FixPathIssue(uploadContext, uploadIssue, cancellationToken);
                    }
                    catch
                    {
                        // This should never be called really, but something might be wrong in the configuration, so we need to prevent this from blowing up on us
                        uploadIssue.IsCritical = false;
                    }

                    if (uploadIssue.IsFixed)
                    {
                        uploadIssues.Remove(uploadIssue);
                    }
                }
            }

            this.EnsureUniqueNames(uploadContext, uploadItems, cancellationToken);

            return uploadIssues;
        }

        /// <summary>
        /// Delegates straight to FixPath; the token is not consulted.
        /// </summary>
        private Boolean FixPathIssue(IUploadContext uploadContext, IUploadIssue uploadIssue, CancellationToken cancellationToken)
        {
            return this.UploadPathUtility.FixPath(uploadContext, uploadIssue.Item);
        }
        
        #endregion GetPathIssues

        #region GetFolderExistsIssues

        /// <summary>
        /// Checks only top-level folders (Level 0) against SharePoint and raises a FolderExists
        /// issue for each folder whose FileRef already exists there. Nested folders and files are
        /// not checked here.
        /// </summary>
        private IUploadIssueCollection GetFolderExistsIssues(IUploadContext uploadContext, IUploadItemCollection uploadItems, CancellationToken cancellationToken)
        {
            UploadIssueCollection uploadIssues = new UploadIssueCollection();
            UploadItemCollection rootLevelFolders = new UploadItemCollection();

            foreach (IUploadItem uploadItem in uploadItems)
            {
                if (uploadItem.Level == 0 && uploadItem.IsFolder)
                {
                    rootLevelFolders.Add(uploadItem);
                }
            }
            
            if (rootLevelFolders.Count > 0)
            {
                // Split(100) divides the folders into groups, and each group is checked with a
                // single SharePoint query.
                List<IUploadItemCollection> spLimitedRootLevelFolders = rootLevelFolders.Split(100);

                for (Int32 i = 0; i < spLimitedRootLevelFolders.Count; i++)
                {
                    IUploadItemCollection currentRootLevelFolders = spLimitedRootLevelFolders[i];
                    cancellationToken.ThrowIfCancellationRequested();
                
                    ISPItemCollection spItems = this.FindExistingItemsOnSharePoint(uploadContext, currentRootLevelFolders, cancellationToken);
                    if (spItems != null)
                    {
                        foreach (IUploadItem currentRootLevelFolder in currentRootLevelFolders)
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            foreach (ISPItem spItem in spItems)
                            {
                                cancellationToken.ThrowIfCancellationRequested();

                                // A folder gets at most one issue, because the inner loop breaks
                                // at the first match.
                                if (currentRootLevelFolder.FileRef.Equals(spItem.FileRef, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    uploadIssues.Add(new UploadIssue(currentRootLevelFolder, UploadIssueType.FolderExists));
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return uploadIssues;
        }
        
        /// <summary>
        /// Supports only the Rename action. Any other action throws, which FixIssues records as an
        /// unfixed, critical issue. Each pass raises CounterValue by one while another upload item
        /// shares the FileRef. Once the FileRef is unique locally, it raises the counter while
        /// SharePoint still has an item at that FileRef. The loop ends only when both checks come
        /// back empty, and every pass that reaches the SharePoint check costs one query.
        /// </summary>
        private Boolean FixFolderExistsIssue(IUploadContext uploadContext, IUploadItemCollection uploadItems, IUploadIssue uploadIssue, CancellationToken cancellationToken)
        {
            Boolean isFixed = false;

            if (uploadIssue.Action != UploadIssueAction.Rename)
            {
                throw new NotSupportedException("uploadIssue.Action");
            }

            IUploadItem uploadItem = uploadIssue.Item;

            UploadItemCollection rootLevelFolders = new UploadItemCollection();
            rootLevelFolders.Add(uploadItem);

            while (!isFixed)
            {
                IUploadItemCollection duplicateItems = this.FindDuplicateItemsInCollection(uploadItem, uploadItems, cancellationToken);
                
                if (duplicateItems != null && duplicateItems.Count > 0)
                {
                    uploadItem.CounterValue++;
                }
                else
                {
                    ISPItemCollection spItems = this.FindExistingItemsOnSharePoint(uploadContext, rootLevelFolders, cancellationToken);
                    if (spItems != null && spItems.Count > 0)
                    {
                        uploadItem.CounterValue++;
                    }
                    else
                    {
                        isFixed = true;
                    }
                }
            }

            if (isFixed)
            {
                // Drops any list item previously linked to this upload item, because the renamed
                // folder is a different target.
                uploadIssue.Item.ListItem = null;
            }

            return isFixed;
        }

        #endregion GetFolderExistsIssues

        #region GetFileExistsIssues

        /// <summary>
        /// Checks every non-folder item, at any level, against SharePoint in groups from
        /// Split(100). A match is marked with ExistsOnSharePoint and gets a FileExists issue. When
        /// automatic renaming of existing mail is configured, .msg issues are renamed here and
        /// removed from the result when the rename succeeds.
        /// </summary>
        private IUploadIssueCollection GetFileExistsIssues(IUploadContext uploadContext, IUploadItemCollection uploadItems, CancellationToken cancellationToken)
        {
            UploadIssueCollection uploadIssues = new UploadIssueCollection();

            UploadItemCollection uploadFiles = new UploadItemCollection();

            foreach (IUploadItem uploadItem in uploadItems)
            {
                if (!uploadItem.IsFolder)
                {
                    uploadFiles.Add(uploadItem);
                }
            }

            if (uploadFiles.Count > 0)
            {
                List<IUploadItemCollection> spLimitedUploadFiles = uploadFiles.Split(100);

                for (Int32 i = 0; i < spLimitedUploadFiles.Count; i++)
                {
                    IUploadItemCollection currentUploadFiles = spLimitedUploadFiles[i];
                    cancellationToken.ThrowIfCancellationRequested();
                
                    ISPItemCollection spItems = this.FindExistingItemsOnSharePoint(uploadContext, currentUploadFiles, cancellationToken);
                    if (spItems != null)
                    {
                        foreach (IUploadItem currentUploadFile in currentUploadFiles)
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            foreach (ISPItem spItem in spItems)
                            {
                                cancellationToken.ThrowIfCancellationRequested();

                                if (currentUploadFile.FileRef.Equals(spItem.FileRef, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // UploadAndCheckInFile reads this flag to decide whether to
                                    // check the file out before overwriting it.
                                    currentUploadFile.ExistsOnSharePoint = true;
                                    uploadIssues.Add(new UploadIssue(currentUploadFile, UploadIssueType.FileExists));
                                    break;
                                }
                            }
                        }
                    }
                }

                if (this.ConfigurationProvider.UploadMailAutomaticallyRenameIfExists)
                {
                    UploadIssueCollection uploadAutomaticFileRenames = new UploadIssueCollection();

                    // The .msg issues are copied into a second collection first, so uploadIssues
                    // is not modified while it is being enumerated. Extension is compared with the
                    // default ordinal Equals, so its case must match exactly.
                    foreach (UploadIssue uploadIssue in uploadIssues)
                    {
                        if (uploadIssue.Item.Extension.Equals(".msg"))
                        {
                            uploadIssue.Action = UploadIssueAction.Rename;
                            uploadAutomaticFileRenames.Add(uploadIssue);
                        }
                    }

                    if (uploadAutomaticFileRenames.Count > 0)
                    {
                        foreach (IUploadIssue uploadIssue in uploadAutomaticFileRenames)
                        {
                            Boolean result = this.FixFileExistsIssue(uploadContext, uploadItems, uploadIssue, cancellationToken);
                            if (result && uploadIssues.Contains(uploadIssue))
                            {
                                uploadIssues.Remove(uploadIssue);
                            }
                        }
                    }
                }
            }

            return uploadIssues;
        }

        /// <summary>
        /// Works like FixFolderExistsIssue, but for files. ExistsOnSharePoint is refreshed on every
        /// SharePoint check, so after a successful rename it is false, and the upload then skips
        /// the check-out step. Only the Rename action is accepted.
        /// </summary>
        private Boolean FixFileExistsIssue(IUploadContext uploadContext, IUploadItemCollection uploadItems, IUploadIssue uploadIssue, CancellationToken cancellationToken)
        {
            Boolean isFixed = false;

            if (uploadIssue.Action != UploadIssueAction.Rename)
            {
                throw new NotSupportedException("uploadIssue.Action");
            }

            IUploadItem uploadItem = uploadIssue.Item;

            UploadItemCollection renamedItems = new UploadItemCollection();
            renamedItems.Add(uploadItem);

            while (!isFixed)
            {
                IUploadItemCollection duplicateItems = this.FindDuplicateItemsInCollection(uploadItem, uploadItems, cancellationToken);
                
                if (duplicateItems != null && duplicateItems.Count > 0)
                {
                    uploadItem.CounterValue++;
                }
                else
                {
                    ISPItemCollection spItems = this.FindExistingItemsOnSharePoint(uploadContext, renamedItems, cancellationToken);

                    uploadItem.ExistsOnSharePoint = spItems != null && spItems.Count > 0;

                    if (uploadItem.ExistsOnSharePoint)
                    {
                        uploadItem.CounterValue++;
                    }
                    else
                    {
                        isFixed = true;
                    }
                }
            }

            if (isFixed)
            {
                uploadIssue.Item.ListItem = null;
            }

            return isFixed;
        }
        
        #endregion GetFileExistsIssues

        #region GetMailPermissionIssues

        /// <summary>
        /// Raises a MailPermission issue for each item whose Name ends in .msg, ignoring case, but
        /// only when the list resolves to Deny. Allow and None return an empty collection.
        /// FixIssues has no handler for this issue type, so such issues always come back unfixed
        /// and critical.
        /// </summary>
        private IUploadIssueCollection GetMailPermissionIssues(IUploadContext uploadContext, IUploadItemCollection uploadItems, CancellationToken cancellationToken)
        {
            UploadIssueCollection uploadIssues = new UploadIssueCollection();

            UploadMailPermissions uploadMailPermissions = this.GetUploadMailPermissionForList(uploadContext, cancellationToken);
            if (uploadMailPermissions == UploadMailPermissions.Deny)
            {
                foreach (IUploadItem uploadItem in uploadItems)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                
                    if (uploadItem.Name.EndsWith(".msg", StringComparison.InvariantCultureIgnoreCase))
                    {
                        uploadIssues.Add(new UploadIssue(uploadItem, UploadIssueType.MailPermission));
                    }
                }
            }

            cancellationToken.ThrowIfCancellationRequested();
            
            return uploadIssues;
        }

        /// <summary>
        /// Downloads the configured permissions XML and decides Allow, Deny or None for the list.
        /// The download is skipped when the URL is blank or not absolute, which gives None. Site
        /// rules are applied first: an exact Deny on the parent web URL gives Deny. Otherwise a
        /// Deny on the web or any ancestor URL gives Deny, unless an Allow exists on the web or any
        /// of its ancestors. List rules then override: an Allow on the list URL lifts a Deny, and a
        /// Deny on it sets Deny.
        /// </summary>
        private UploadMailPermissions GetUploadMailPermissionForList(IUploadContext uploadContext, CancellationToken cancellationToken)
        {
            UploadMailPermissions uploadMailPermissions = UploadMailPermissions.None;

            String uploadMailPermissionsUrl = this.ConfigurationProvider.UploadMailPermissionsUrl;
            // Stays empty when no download happens. Both SelectSingleNode calls then return null,
            // and the result is None.
            XmlDocument xmlDocument = new XmlDocument();
            
            Int32 tryCount = 0;
            Boolean tryUntilMet = false;
            while (!tryUntilMet)
            {
                if (!String.IsNullOrWhiteSpace(uploadMailPermissionsUrl) && Uri.IsWellFormedUriString(uploadMailPermissionsUrl, UriKind.Absolute))
                {
                    try
                    {
                        using (WebServiceClient webServiceClient = this.WebServiceLocator.GetServiceClient(uploadContext.SPList.NavigationModel.WebServiceContract, cancellationToken, true, true))
                        {
                            byte[] data = webServiceClient.DownloadData(uploadMailPermissionsUrl);
                            String content = Encoding.UTF8.GetString(data);
                            xmlDocument.LoadXml(content);
                            tryUntilMet = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed download is retried while tryCount is below 3 and the locator
                        // reports that it handled the exception, so at most four attempts are
                        // made. Otherwise the exception is rethrown to the caller.
                        if (tryCount < 3 && this.WebServiceLocator.TryHandleServiceException(uploadContext.SPList.NavigationModel.WebServiceContract, ex) == true)
                        {
                            tryCount++;
                        }
                        else
                        {
                            throw ex;
                        }
                    }
                }
                else
                {
                    tryUntilMet = true;
                }
            }

            // Only the first Allow element and the first Deny element anywhere in the document are
            // consulted.
            XmlNode xmlNodeAllow = xmlDocument.SelectSingleNode("//Allow");
            XmlNode xmlNodeDeny = xmlDocument.SelectSingleNode("//Deny");

            if (xmlNodeAllow == null && xmlNodeDeny == null)
            {
                return UploadMailPermissions.None;
            }

            if (this.CheckIfUrlExistsInUploadMailPermissions(xmlNodeDeny, uploadContext.SPList.ParentWebUrl))
            {
                uploadMailPermissions = UploadMailPermissions.Deny;
            }

            if (uploadMailPermissions == UploadMailPermissions.None)
            {
                Boolean webHasMailDeny = false;
                this.CheckIfUrlExistsInUploadMailPermissionsRecursive(xmlNodeDeny, uploadContext.SPList.ParentWebUrl, ref webHasMailDeny);

                if (webHasMailDeny)
                {
                    Boolean webHasMailAllow = false;
                    this.CheckIfUrlExistsInUploadMailPermissionsRecursive(xmlNodeAllow, uploadContext.SPList.ParentWebUrl, ref webHasMailAllow);

                    if (webHasMailAllow)
                    {
                        uploadMailPermissions = UploadMailPermissions.Allow;
                    }
                    else
                    {
                        uploadMailPermissions = UploadMailPermissions.Deny;
                    }
                }
            }

            if (uploadMailPermissions == UploadMailPermissions.Deny)
            {
                if (this.CheckIfUrlExistsInUploadMailPermissions(xmlNodeAllow, uploadContext.SPList.AbsoluteUrl))
                {
                    uploadMailPermissions = UploadMailPermissions.Allow;
                }
            }
            else
            {
                if (this.CheckIfUrlExistsInUploadMailPermissions(xmlNodeDeny, uploadContext.SPList.AbsoluteUrl))
                {
                    uploadMailPermissions = UploadMailPermissions.Deny;
                }
            }

            return uploadMailPermissions;
        }

        /// <summary>
        /// Looks for any descendant of xmlNode whose Url attribute equals url, ignoring case. XPath
        /// 1.0 has no lower-case function, so translate maps the upper-case form of each character
        /// in the url to its lower-case form. Characters that do not occur in the url need no
        /// mapping, because they could not match anyway. Single quotes are removed from the
        /// translate strings because they delimit those XPath literals. Returns false for a null
        /// node or an empty url.
        /// </summary>
        private Boolean CheckIfUrlExistsInUploadMailPermissions(XmlNode xmlNode, String url)
        {
            String urlLower = url;
            Boolean result = false;

            if (xmlNode != null && !String.IsNullOrEmpty(urlLower))
            {
                urlLower = urlLower.ToLower();
                String urlXPath = "\"" + urlLower + "\"";

                urlLower = urlLower.Replace("'", "");

                XmlNode node = xmlNode.SelectSingleNode(".//*[translate(@Url,'" + urlLower.ToUpper() + "', '" + urlLower + "') = " + urlXPath + "]");
                if (node != null)
                {
                    result = true;
                }
            }

            return result;
        }

        private void CheckIfUrlExistsInUploadMailPermissionsRecursive(XmlNode xmlNode, String url, ref Boolean exists)
        {
            if (url.Contains("/"))
            {
                if (this.CheckIfUrlExistsInUploadMailPermissions(xmlNode, url))
                {
                    exists = true;
                    return;
                }

                url = url.Remove(url.LastIndexOf("/"));
                this.CheckIfUrlExistsInUploadMailPermissionsRecursive(xmlNode, url, ref exists);
            }
        }
        
        #endregion GetMailPermissionIssues

        #endregion

        #region Upload

        #region CreateFolder

        /// <summary>
        /// Reuses the folder when one is already found by FileRef. Otherwise it creates the folder
        /// through a New batch whose FSObjType of 1 marks a folder in the Lists web service, then
        /// reloads the item so that ListItem holds the folder's ID. Only the ID field is loaded.
        /// Any ErrorCode not accepted by the check below throws, with the whole response as the
        /// message.
        /// </summary>
        private void CreateFolder(IUploadContext uploadContext, IUploadItem item, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            SPFieldCollection fieldList = new SPFieldCollection();
            fieldList.Add(uploadContext.SPList.Fields["ID"]);
            item.ListItem = this.GetSPItemByFileRef(uploadContext, item, fieldList, cancellationToken);
            if (item.ListItem == null)
            {
                XmlDocument xmlDocument = new XmlDocument();
                XmlNode xmlNodeElement = xmlDocument.CreateNode(XmlNodeType.Element, "Batch", "");

                XmlAttribute xmlAttributeOnError = xmlDocument.CreateAttribute("OnError");
                XmlAttribute xmlAttributeListVersion = xmlDocument.CreateAttribute("ListVersion");
                xmlNodeElement.Attributes.Append(xmlAttributeOnError);
                xmlNodeElement.Attributes.Append(xmlAttributeListVersion);
                // OnError Continue and ListVersion 1 are set on the Batch element that wraps the
                // single Method.
                xmlNodeElement.Attributes["OnError"].Value = "Continue";
                xmlNodeElement.Attributes["ListVersion"].Value = "1";

                // Makes BaseName relative to the list's root folder. With FileRef
                // sites/a/Docs/Sub/New and RootFolder /sites/a/Docs (13 characters), prefixing a
                // slash and removing 14 characters leaves Sub/New.
                String folderName = String.Format(@"/{0}", item.FileRef);
                folderName = folderName.Remove(0, uploadContext.SPList.RootFolder.Length + 1);

                // The names are passed through EnsureXmlString because they are concatenated into
                // raw InnerXml; a name such as R&D would otherwise break the parse.
                String innerNodeXml = @"<Method ID='1' Cmd='New'>
                                <Field Name='ID'>New</Field>
                                <Field Name='BaseName'>" + this.EnsureXmlString(folderName) + @"</Field> 
                                <Field Name='ID'>" + this.EnsureXmlString(item.Name) + @"</Field>
                                <Field Name='FSObjType'>1</Field>
                                </Method>";
                
                xmlNodeElement.InnerXml = innerNodeXml;

                cancellationToken.ThrowIfCancellationRequested();
                XmlNode xmlNodeResult = this.SPListService.UpdateListItems(uploadContext.SPList, xmlNodeElement, cancellationToken);

                // The response is loaded into the same document so that ErrorCode elements can be
                // found by tag name.
                xmlDocument.LoadXml(xmlNodeResult.OuterXml);

                if (xmlDocument.GetElementsByTagName("ErrorCode") != null && xmlDocument.GetElementsByTagName("ErrorCode").Count > 0)
                {
                    // 0x00000000 means success. The Contains test accepts any code that includes
                    // 0x000.
                    String errorId = xmlDocument.GetElementsByTagName("ErrorCode").Item(0).InnerText;
                    if (!errorId.Contains("0x000") && item.ListItem == null && !errorId.Equals("0x8107090d", StringComparison.InvariantCultureIgnoreCase)) // EDGE CASE: 0x8107090d == filename already exists.
                    {
                        throw new Exception(xmlNodeResult.OuterXml);
                    }
                }

                cancellationToken.ThrowIfCancellationRequested();
                // Reloaded after creation, so ListItem points at the folder whether this call
                // created it or the server reported that it already existed.
                item.ListItem = this.GetSPItemByFileRef(uploadContext, item, fieldList, cancellationToken);
            }
        }

        #endregion CreateFolder

        #region UploadFile - New method

        /// <summary>
        /// Uploads the local file with an HTTP PUT to the file's URL and then loads its list item.
        /// The PUT runs asynchronously, and this thread waits on a monitor until the client is idle
        /// and the completion callback has run, waking every two seconds to check for cancellation.
        /// A failed or cancelled transfer shows up as uploadItem.Error, which is rethrown. No
        /// check-in happens here; CheckInSPItem does that when CopyFileProperties asks for it.
        /// </summary>
        private void UploadAndCheckInFile(IUploadContext uploadContext, IUploadItem uploadItem, CancellationToken cancellationToken)
        {
            Uri fileUri = new Uri(new Uri(uploadContext.SPList.ParentWebUrl), String.Format("/{0}", uploadItem.FileRef));
 
            // In libraries that require check-out, a file that already exists is checked out
            // before it is overwritten. Failures are ignored, and the PUT is attempted anyway.
            if (uploadContext.SPList.RequireCheckOut && uploadItem.ExistsOnSharePoint)
            {
                try
                {
                    this.SPListService.CheckOutFile(uploadContext.SPList, fileUri.ToString(), false, cancellationToken);
                }
                catch (Exception) { }
            }

            // Opens the file and reads one byte to test whether it can be read. If that throws,
            // for instance on a sharing violation, the file is copied into a fresh temp folder and
            // LocalPath is redirected to the copy.
            try
            {
                using (FileStream test = File.OpenRead(uploadItem.LocalPath))
                {
                    test.Read(new Byte[1], 0, 1);
                }
            }
            catch
            {
                String tempFilePath = Path.Combine(TempFolderHelper.CreateUniqueTempFolder(), String.Format(@"{0}.tmp", TempFolderHelper.GetRandomName()));
                LongPathFile.Copy(uploadItem.LocalPath, tempFilePath, true);
                uploadItem.LocalPath = tempFilePath;
            }

            Object syncLock = new Object();
            Int32 syncTimeout = 2000;
            Boolean isCancelled = false;
            while (!isCancelled)
            {
                // This thread holds syncLock, but Monitor.Wait releases it while waiting, so the
                // completion lambda can take the lock and call Pulse.
                lock (syncLock)
                {
                    using (WebServiceClient webServiceClient = this.WebServiceLocator.GetServiceClient(uploadContext.SPList.NavigationModel.WebServiceContract, cancellationToken, true, true))
                    {
                        Boolean isCompleted = false;
                        // The named handler is attached first. Multicast delegates run in
                        // subscription order, so Error is set before the lambda marks completion
                        // and wakes the waiter.
                        webServiceClient.UploadFileCompleted += this.webServiceClient_UploadFileCompleted;
                        webServiceClient.UploadFileCompleted += (s, e) => { lock (syncLock) { isCompleted = true; Monitor.Pulse(syncLock); } };

                        try
                        {
                            webServiceClient.UploadFileAsync(fileUri, "PUT", uploadItem.LocalPath, uploadItem);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(ex.ToString());
                        }

                        // Waiting on both IsBusy and isCompleted guarantees that the completion
                        // handlers have run before Error is read. On cancellation, CancelAsync is
                        // called once, and the handler then records an OperationCanceledException
                        // as Error.
                        while (webServiceClient.IsBusy || !isCompleted)
                        {
                            Monitor.Wait(syncLock, syncTimeout);

                            if (cancellationToken.IsCancellationRequested && !isCancelled)
                            {
                                webServiceClient.CancelAsync();
                                isCancelled = true;
                            }
                        }
                    }
                }

                // The outer loop body runs once: it either rethrows the recorded error or breaks.
                if (uploadItem.Error != null)
                {
                    throw uploadItem.Error;
                }
                else
                {
                    break;
                }
            }

            // Retrieve the list item of the uploaded file
            if (uploadItem.Error == null)
            {
                cancellationToken.ThrowIfCancellationRequested();
                SPFieldCollection fieldList = new SPFieldCollection();
                fieldList.Add(uploadContext.SPList.Fields["ID"]);
                uploadItem.ListItem = this.GetSPItemByFileRef(uploadContext, uploadItem, fieldList, cancellationToken);
            }
        }

        #endregion UploadFile - New method

        #region UploadFile - Old method

        /// <summary>
        /// A second PUT variant. The whole file is read into memory and sent with UploadDataAsync,
        /// and the thread waits only on IsBusy with a one-second poll. On an error it asks the
        /// locator to handle the exception, clears Error and tries again, for up to three retries,
        /// then rethrows. After a cancel the loop ends, and the token check below throws.
        /// </summary>
        private void UploadAndCheckInFileOLD(IUploadContext uploadContext, IUploadItem uploadItem, CancellationToken cancellationToken)
        {
            Uri fileUri = new Uri(new Uri(uploadContext.SPList.ParentWebUrl), String.Format("/{0}", uploadItem.FileRef));
 
            if (uploadContext.SPList.RequireCheckOut && uploadItem.ExistsOnSharePoint)
            {
                try
                {
                    this.SPListService.CheckOutFile(uploadContext.SPList, fileUri.ToString(), false, cancellationToken);
                }
                catch (Exception) { }
            }

            Object syncLock = new Object();
            Int32 tryCount = 0;
            Int32 syncTimeout = 1000;
            Boolean isCancelled = false;
            while (!isCancelled)
            {
                lock (syncLock)
                {
                    using (WebServiceClient webServiceClient = this.WebServiceLocator.GetServiceClient(uploadContext.SPList.NavigationModel.WebServiceContract, cancellationToken, true, true))
                    {
                        webServiceClient.UploadDataCompleted += this.webServiceClient_UploadDataCompleted;

                        try
                        {
                            Byte[] fileData = null;
                            // The first attempt opens the file with default sharing. If that
                            // fails, the file is reopened with FileShare.ReadWrite, so a file that
                            // is already open elsewhere for writing can still be read.
                            try
                            {
                                using (FileStream fileStream = LongPathFile.Open(uploadItem.LocalPath, FileMode.Open, FileAccess.Read))
                                {
                                    fileData = new Byte[fileStream.Length];
                                    fileStream.Read(fileData, 0, fileData.Length);
                                }
                            }
                            catch
                            {
                                using (FileStream fileStream = LongPathFile.Open(uploadItem.LocalPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                {
                                    fileData = new Byte[fileStream.Length];
                                    fileStream.Read(fileData, 0, fileData.Length);
                                }
                            }

                            webServiceClient.UploadDataAsync(fileUri, "PUT", fileData, uploadItem);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(ex.ToString());
                        }

                        while (webServiceClient.IsBusy)
                        {
                            Monitor.Wait(syncLock, syncTimeout);

                            if (cancellationToken.IsCancellationRequested && !isCancelled)
                            {
                                webServiceClient.CancelAsync();
                                isCancelled = true;
                            }
                        }
                    }
                }

                if (uploadItem.Error != null)
                {
                    if (tryCount < 3)
                    {
                        this.WebServiceLocator.TryHandleServiceException(uploadContext.SPList.NavigationModel.WebServiceContract, uploadItem.Error);
                        uploadItem.Error = null;
                        tryCount++;
                    }
                    else
                    {
                        throw uploadItem.Error;
                    }
                }
                else
                {
                    break;
                }
            }

            cancellationToken.ThrowIfCancellationRequested();
            SPFieldCollection fieldList = new SPFieldCollection();
            fieldList.Add(uploadContext.SPList.Fields["ID"]);
            uploadItem.ListItem = this.GetSPItemByFileRef(uploadContext, uploadItem, fieldList, cancellationToken);
        }

        #endregion UploadFile - Old method

        #region OnEventsDataUploadCompleted

        /// <summary>
        /// Detaches itself from the client first, then records the outcome on the upload item that
        /// was passed as UserState. A cancel becomes an OperationCanceledException, and a failed
        /// transfer copies the transfer error. Success leaves Error untouched. Exceptions here are
        /// only logged as warnings.
        /// </summary>
        private void webServiceClient_UploadDataCompleted(Object sender, UploadDataCompletedEventArgs e)
        {
            try
            {
                ((WebServiceClient)sender).UploadDataCompleted -= this.webServiceClient_UploadDataCompleted;
                if (e.Cancelled)
                {
                    ((IUploadItem)e.UserState).Error = new OperationCanceledException(); 
                }
                else if (e.Error != null)
                {
                    ((IUploadItem)e.UserState).Error = e.Error;
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.Message, Category.Warn, Priority.Medium);
            }
        }

        /// <summary>
        /// Counterpart for UploadFileAsync, used by UploadAndCheckInFile, with the same mapping of
        /// outcomes onto uploadItem.Error.
        /// </summary>
        private void webServiceClient_UploadFileCompleted(Object sender, UploadFileCompletedEventArgs e)
        {
            try
            {
                ((WebServiceClient)sender).UploadFileCompleted -= this.webServiceClient_UploadFileCompleted;
                if (e.Cancelled)
                {
                    ((IUploadItem)e.UserState).Error = new OperationCanceledException();
                }
                else if (e.Error != null)
                {
                    ((IUploadItem)e.UserState).Error = e.Error;
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.Message, Category.Warn, Priority.Medium);
            }
        }

        #endregion OnEventsDataUploadCompleted

        #region UploadFile

        /// <summary>
        /// Routes a plain or OLE file. Without ExtraData, the file goes to the library or, for
        /// other lists, to the context item's attachments. With OutlookItemInfo as ExtraData, it is
        /// handled as a dragged mail: in non-library lists the subject first fills an empty item
        /// Title, and in libraries the mail properties are written when that is configured and the
        /// upload produced a ListItem. ExtraData of any other type uploads nothing.
        /// </summary>
        private void UploadFile(IUploadContext uploadContext, UploadFileItem uploadItem, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (uploadItem.ExtraData == null)
            {
                if (uploadContext.SPList.IsDocumentLibrary)
                {
                    this.UploadAndCheckInFile(uploadContext, uploadItem, cancellationToken);
                }
                else
                {
                    this.UploadFileToItemAttachments(uploadContext, uploadItem, cancellationToken);
                }
            }
            else
            {
                OutlookItemInfo outlookItemInfo = uploadItem.ExtraData as OutlookItemInfo;
                if (outlookItemInfo != null)
                {
                    if (uploadContext.SPList.IsDocumentLibrary)
                    {
                        this.UploadAndCheckInFile(uploadContext, uploadItem, cancellationToken);
                    }
                    else
                    {
                        this.SaveMailSubjectToNewItemTitle(uploadContext, outlookItemInfo, cancellationToken);
                        this.UploadFileToItemAttachments(uploadContext, uploadItem, cancellationToken);
                    }

                    if (this.ConfigurationProvider.UploadMailSavePropertiesToSharePoint &&
                        uploadContext.SPList.IsDocumentLibrary && uploadItem.ListItem != null)
                    {
                        this.SaveMailPropertiesToSharePointItem(uploadContext, uploadItem, outlookItemInfo, cancellationToken);
                    }
                }
            }
        }

        #endregion UploadFile

        #region UploadMail

        /// <summary>
        /// Exports the Outlook message to LocalPath if nothing is there yet, uploads it, and writes
        /// its properties when configured. It then applies the configured mailbox actions in order:
        /// mark as read, categorize, move. The actions run only after the upload steps returned,
        /// because any exception leaves the method earlier. Categorize and move also require
        /// non-blank categories and a non-blank destination.
        /// </summary>
        private void UploadMail(IUploadContext uploadContext, UploadMailItem uploadItem, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (!File.Exists(uploadItem.LocalPath))
            {
                using (OutlookItem outlookItem = OutlookItem.FromEntryId(uploadItem.OutlookItemInfo.EntryId))
                {
                    outlookItem.SaveAs(uploadItem.LocalPath, false);
                }
            }

            if (uploadContext.SPList.IsDocumentLibrary)
            {
                this.UploadAndCheckInFile(uploadContext, uploadItem, cancellationToken);
            }
            else
            {
                // Non-library lists get the subject as the item Title before the message is added
                // as an attachment.
                this.SaveMailSubjectToNewItemTitle(uploadContext, uploadItem, cancellationToken);
                this.UploadFileToItemAttachments(uploadContext, uploadItem, cancellationToken);
            }
            
            if (this.ConfigurationProvider.UploadMailSavePropertiesToSharePoint && uploadContext.SPList.IsDocumentLibrary && uploadItem.ListItem != null)
            {
                this.SaveMailPropertiesToSharePointItem(uploadContext, uploadItem, cancellationToken);
            }
            
            // The message is opened again by EntryId for the mailbox actions.
            using (OutlookItem outlookItem = OutlookItem.FromEntryId(uploadItem.OutlookItemInfo.EntryId))
            {
                if (this.ConfigurationProvider.UploadMailActionMarkAsRead)
                {
                    outlookItem.MarkAsRead();
                }

                if (this.ConfigurationProvider.UploadMailActionCategorize && !String.IsNullOrWhiteSpace(this.ConfigurationProvider.UploadMailActionCategorizeCategories))
                {
                    outlookItem.Categorize(this.ConfigurationProvider.UploadMailActionCategorizeCategories);
                }

                if (this.ConfigurationProvider.UploadMailActionMove && !String.IsNullOrWhiteSpace(this.ConfigurationProvider.UploadMailActionMoveDestination))
                {
                    outlookItem.Move(this.ConfigurationProvider.UploadMailActionMoveDestination);
                }
            }
        }

        #endregion UploadMail

        #region UploadSharePointItem

        /// <summary>
        /// Downloads the source file from its own site into LocalPath when that file is missing,
        /// then uploads it to the target library or to the item attachments. The download counts as
        /// successful only if the file exists afterwards; otherwise it is retried up to three more
        /// times before "File is not downloaded" is thrown. A cancel during the download calls
        /// CancelAsync, and the token check then throws.
        /// </summary>
        private void UploadSharePointItem(IUploadContext uploadContext, UploadSharePointItem uploadItem, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            if (!File.Exists(uploadItem.LocalPath))
            {
                Object syncLock = new Object();
                Int32 tryCount = 0;
                Int32 syncTimeout = 1000;
                Boolean isCancelled = false;
                while (!isCancelled)
                {
                    lock (syncLock)
                    {
                        // Resolving /SourceFileRef against the source contract's ServiceUrl keeps
                        // only that URL's scheme and host.
                        Uri fileUri = new Uri(new Uri(uploadItem.SourceWebServiceContract.ServiceUrl), String.Format("/{0}", uploadItem.SourceFileRef));
                        using (WebServiceClient webServiceClient = this.WebServiceLocator.GetServiceClient(uploadItem.SourceWebServiceContract, cancellationToken, true, true))
                        {
                            webServiceClient.DownloadFileCompleted += webServiceClient_DownloadFileCompleted;
                            webServiceClient.DownloadFileAsync(fileUri, uploadItem.LocalPath, isCancelled);
                            while (webServiceClient.IsBusy)
                            {
                                Monitor.Wait(syncLock, syncTimeout);

                                if (cancellationToken.IsCancellationRequested && !isCancelled)
                                {
                                    webServiceClient.CancelAsync();
                                    isCancelled = true;
                                }
                            }
                        }
                    }

                    cancellationToken.ThrowIfCancellationRequested();

                    if (File.Exists(uploadItem.LocalPath))
                    {
                        break;
                    }
                    else
                    {
                        if (tryCount < 3)
                        {
                            tryCount++;
                        }
                        else
                        {
                            throw new Exception("File is not downloaded");
                        }
                    }
                }
            }

            cancellationToken.ThrowIfCancellationRequested();

            if (uploadContext.SPList.IsDocumentLibrary)
            {
                this.UploadAndCheckInFile(uploadContext, uploadItem, cancellationToken);
            }
            else
            {
                this.UploadFileToItemAttachments(uploadContext, uploadItem, cancellationToken);
            }
        }

        private void webServiceClient_DownloadFileCompleted(Object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                ((WebServiceClient)sender).UploadFileCompleted -= this.webServiceClient_UploadFileCompleted;
            }
            catch
            {
                // Do not do anything
            }
        }

        #endregion UploadSharePointItem

        #region UploadFileToItemAttachments

        /// <summary>
        /// Replaces an attachment on the context item. It first deletes the first attachment whose
        /// URL ends with the upload item's FileRef, ignoring any error from the lookup or the
        /// delete, then sends the file through Lists.AddAttachment under uploadItem.Name. On
        /// success, ListItem is set to the context item, so later steps work on the parent item.
        /// Any AddAttachment failure is rethrown wrapped in a new Exception.
        /// </summary>
        private void UploadFileToItemAttachments(IUploadContext uploadContext, IUploadItem uploadItem, CancellationToken cancellationToken)
        {
            Object syncLock = new Object();
            Boolean isCancelled = false;

            try
            {
                ISPAttachmentCollection attachments = this.SPListService.LoadAttachments(uploadContext.SPList, uploadContext.SPItem, cancellationToken);
                if (attachments != null && attachments.Count > 0)
                {
                    foreach (ISPAttachment attachment in attachments)
                    {
                        if (attachment.Url.EndsWith(uploadItem.FileRef, StringComparison.InvariantCultureIgnoreCase))
                        {
                            this.SPListService.DeleteAttachment(uploadContext.SPList, uploadContext.SPItem, attachment, cancellationToken);
                            break;
                        }
                    }
                }
            }
            catch { }

            lock (syncLock)
            {
                // The loop body runs once: it either throws or breaks.
                while (!isCancelled)
                {
                    using (Lists lists = this.WebServiceLocator.GetService<Lists>(uploadContext.SPList.NavigationModel.WebServiceContract, cancellationToken, true, true))
                    {
                        try
                        {
                            using (FileStream fileStream = LongPathFile.Open(uploadItem.LocalPath, FileMode.Open, FileAccess.Read))
                            {
                                Byte[] buffer = new Byte[fileStream.Length];
                                fileStream.Read(buffer, 0, buffer.Length);
                                // The whole file is read into one buffer because AddAttachment
                                // takes the content as a byte array.
                                lists.AddAttachment(uploadContext.SPList.Id.ToString(), uploadContext.SPItem.Id, uploadItem.Name, buffer);
                            }

                            uploadItem.ListItem = uploadContext.SPItem;
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(ex.ToString());
                        }
                    }

                    if (uploadItem.Error != null)
                    {
                        throw uploadItem.Error;
                    }
                    else
                    {
                        break;
                    }
                }

                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        #endregion UploadFileToItemAttachments

        #region SaveMailSubjectToNewItemTitle

        /// <summary>
        /// Copies the Outlook subject into the context item's Title, but only when the list has a
        /// Title field and the item's Title is empty. Tabs and line breaks become spaces. A subject
        /// longer than 200 characters is cut to its first 199, so a 250-character subject keeps 199
        /// characters while one of exactly 200 is kept whole. The local Title is updated only when
        /// the response text is 0x00000000. Any failure is logged, and the upload continues.
        /// </summary>
        private void SaveMailSubjectToNewItemTitle(IUploadContext uploadContext, UploadMailItem uploadMailItem, CancellationToken cancellationToken)
        {
            try
            {
                ISPItem spItem = uploadContext.SPItem;
                if (spItem != null && uploadContext.SPList.Fields["Title"] != null)
                {
                    Object currentTitle = spItem["Title"];
                    if (currentTitle == null || String.IsNullOrWhiteSpace(currentTitle.ToString()))
                    {
                        String subject = String.Empty;

                        using (OutlookItem outlookItem = OutlookItem.FromEntryId(uploadMailItem.OutlookItemInfo.EntryId))
                        {
                            subject = outlookItem.GetSubject();
                        }

                        if (!String.IsNullOrWhiteSpace(subject))
                        {
                            subject = Regex.Replace(subject, "\t|\n|\r", " ");

                            if (subject.Length > 200)
                            {
                                subject = subject.Substring(0, 199);
                            }

                            subject = subject.Trim();

                            StringBuilder listItemXml = new StringBuilder();
                            String fieldXmlFormat = "<Field Name='{0}'>{1}</Field>";

                            listItemXml.Append("<Method ID='1' Cmd='Update'>{0}");
                            listItemXml.Append(String.Format(fieldXmlFormat, "ID", spItem.Id));
                            listItemXml.Append(String.Format(fieldXmlFormat, "Title", this.EnsureXmlString(subject)));
                            listItemXml.Append("</Method>");

                            XmlDocument xmlDocument = new XmlDocument();
                            XmlElement xmlElementBatch = xmlDocument.CreateElement("Batch");
                            xmlElementBatch.InnerXml = listItemXml.ToString();

                            cancellationToken.ThrowIfCancellationRequested();
                            XmlNode xmlNode = this.SPListService.UpdateListItems(uploadContext.SPList, xmlElementBatch, cancellationToken);

                            if (xmlNode.InnerText == "0x00000000")
                            {
                                uploadContext.SPItem["Title"] = subject;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Warn, Priority.High);
            }
        }

        /// <summary>
        /// Same steps as the UploadMailItem overload, but takes the OutlookItemInfo carried in an
        /// OLE file's ExtraData.
        /// </summary>
        private void SaveMailSubjectToNewItemTitle(IUploadContext uploadContext, OutlookItemInfo outlookItemInfo, CancellationToken cancellationToken)
        {
            try
            {
                ISPItem spItem = uploadContext.SPItem;
                if (spItem != null && uploadContext.SPList.Fields["Title"] != null)
                {
                    Object currentTitle = spItem["Title"];
                    if (currentTitle == null || String.IsNullOrWhiteSpace(currentTitle.ToString()))
                    {
                        String subject = String.Empty;

                        using (OutlookItem outlookItem = OutlookItem.FromEntryId(outlookItemInfo.EntryId))
                        {
                            subject = outlookItem.GetSubject();
                        }

                        if (!String.IsNullOrWhiteSpace(subject))
                        {
                            subject = Regex.Replace(subject, "\t|\n|\r", " ");

                            if (subject.Length > 200)
                            {
                                subject = subject.Substring(0, 199);
                            }

                            subject = subject.Trim();

                            StringBuilder listItemXml = new StringBuilder();
                            String fieldXmlFormat = "<Field Name='{0}'>{1}</Field>";

                            listItemXml.Append("<Method ID='1' Cmd='Update'>{0}");
                            listItemXml.Append(String.Format(fieldXmlFormat, "ID", spItem.Id));
                            listItemXml.Append(String.Format(fieldXmlFormat, "Title", this.EnsureXmlString(subject)));
                            listItemXml.Append("</Method>");

                            XmlDocument xmlDocument = new XmlDocument();
                            XmlElement xmlElementBatch = xmlDocument.CreateElement("Batch");
                            xmlElementBatch.InnerXml = listItemXml.ToString();

                            cancellationToken.ThrowIfCancellationRequested();
                            XmlNode xmlNode = this.SPListService.UpdateListItems(uploadContext.SPList, xmlElementBatch, cancellationToken);

                            if (xmlNode.InnerText == "0x00000000")
                            {
                                uploadContext.SPItem["Title"] = subject;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Warn, Priority.High);
            }
        }

        #endregion SaveMailSubjectToNewItemTitle
        
        #region UpdateSPItem

        /// <summary>
        /// Sends one Update method that keeps the target's ID, FileRef and Title and copies the
        /// source item's editable values. Only fields shown in the edit form and not read-only are
        /// copied. Title and any field whose internal name contains FileLeafRef, the file name
        /// field, are excluded. Source fields whose value is null are left out, so the target keeps
        /// its own value for them.
        /// </summary>
        private void UpdateSPItem(IUploadContext uploadContext, ISPItem sourceSPItem, ISPItem targetSPItem, CancellationToken cancellationToken)
        {
            StringBuilder listItemXml = new StringBuilder();
            String fieldXmlFormat = "<Field Name='{0}'>{1}</Field>";

            listItemXml.Append("<Method ID='1' Cmd='Update'>{0}");

            // Set fixed values from the target item
            listItemXml.Append(String.Format(fieldXmlFormat, "ID", targetSPItem.Id));
            listItemXml.Append(String.Format(fieldXmlFormat, "FileRef", this.EnsureXmlString(targetSPItem.FileRef)));
            listItemXml.Append(String.Format(fieldXmlFormat, "Title", this.EnsureXmlString(targetSPItem.Title)));

            // Now merge the rest of the field values
            Object value;
            foreach (ISPField field in uploadContext.SPList.Fields)
            {
                if (field.ShowInEditForm && !field.ReadOnly)
                {
                    if (!(field.Hidden && !field.ShowInEditForm))
                    {
                        if (!(field.Type == SPFieldType.User && !field.ShowInEditForm))
                        {
                            if (!(field.InternalName == "Title") && !field.InternalName.Contains("FileLeafRef"))
                            {
                                value = sourceSPItem[field.InternalName];
                                if (value != null)
                                {
                                    // Each value goes in as its ToString form, escaped for XML.
                                    listItemXml.Append(String.Format(fieldXmlFormat, field.InternalName, this.EnsureXmlString(value.ToString())));
                                }
                            }
                        }
                    }
                }
            }

            listItemXml.Append("</Method>");

            XmlDocument xmlDocument = new XmlDocument();
            XmlElement xmlElementBatch = xmlDocument.CreateElement("Batch");
            xmlElementBatch.InnerXml = listItemXml.ToString();

            cancellationToken.ThrowIfCancellationRequested();
            this.SPListService.UpdateListItems(uploadContext.SPList, xmlElementBatch, cancellationToken);
        }
        
        #endregion UpdateSPItem

        #region CheckInSPItem

        /// <summary>
        /// Checks the item in only if it is marked checked out. Lists.CheckInFile takes 0 for a
        /// minor and 1 for a major check-in, so libraries with minor versions enabled get a minor
        /// check-in. CheckedOut becomes the inverse of the result, and any exception sets it to
        /// true, so the item still shows as checked out.
        /// </summary>
        private void CheckInSPItem(IUploadContext uploadContext, ISPItem spItem, CancellationToken cancellationToken)
        {
            try
            {
                if (spItem.CheckedOut)
                {
                    String checkInType = "1";
                    if (uploadContext.SPList.EnableMinorVersion)
                    {
                        checkInType = "0";
                    }

                    spItem.CheckedOut = !this.SPListService.CheckInFile(uploadContext.SPList, spItem, null, checkInType, cancellationToken);
                }
            }
            catch { spItem.CheckedOut = true; }
        }

        #endregion CheckInSPItem

        #region SaveMailPropertiesToSharePointItem

        /// <summary>
        /// Writes the mapped mail properties to the uploaded item through a batch built by
        /// EmailFieldMappingsHelper; a blank batch sends nothing. OnError Continue lets the other
        /// methods in the batch proceed when one of them fails.
        /// </summary>
        private void SaveMailPropertiesToSharePointItem(IUploadContext uploadContext, UploadMailItem uploadMailItem, CancellationToken cancellationToken)
        {
            String xmlBatch = EmailFieldMappingsHelper.BuildXmlBatch(uploadContext, uploadMailItem, cancellationToken);
            if (!String.IsNullOrWhiteSpace(xmlBatch))
            {
                XmlDocument xmlDocument = new XmlDocument();
                XmlElement xmlElementBatch = xmlDocument.CreateElement("Batch");
                xmlElementBatch.InnerXml = xmlBatch;

                XmlAttribute xmlAttributeOnError = xmlDocument.CreateAttribute("OnError");
                xmlAttributeOnError.Value = "Continue";
                xmlElementBatch.Attributes.Append(xmlAttributeOnError);

                cancellationToken.ThrowIfCancellationRequested();
                this.SPListService.UpdateListItems(uploadContext.SPList, xmlElementBatch, cancellationToken);
            }
        }

        /// <summary>
        /// Overload for mail dragged as an OLE file, taking the OutlookItemInfo separately from the
        /// upload item.
        /// </summary>
        private void SaveMailPropertiesToSharePointItem(IUploadContext uploadContext, UploadItemBase uploadItem, OutlookItemInfo outlookItemInfo, CancellationToken cancellationToken)
        {
            String xmlBatch = EmailFieldMappingsHelper.BuildXmlBatch(uploadContext, uploadItem, outlookItemInfo, cancellationToken);
            if (!String.IsNullOrWhiteSpace(xmlBatch))
            {
                XmlDocument xmlDocument = new XmlDocument();
                XmlElement xmlElementBatch = xmlDocument.CreateElement("Batch");
                xmlElementBatch.InnerXml = xmlBatch;

                XmlAttribute xmlAttributeOnError = xmlDocument.CreateAttribute("OnError");
                xmlAttributeOnError.Value = "Continue";
                xmlElementBatch.Attributes.Append(xmlAttributeOnError);

                cancellationToken.ThrowIfCancellationRequested();
                this.SPListService.UpdateListItems(uploadContext.SPList, xmlElementBatch, cancellationToken);
            }
        }

        #endregion SaveMailPropertiesToSharePointItem

        #region SaveMailPreviewOBSOLETE

        /// <summary>
        /// Saves the message as HTML, compresses it with GZipHelper, and writes the Base64 text of
        /// the compressed file to a .txt file that PreviewFilePath then points at. This runs only
        /// when the list has an EmailCompressedHtmlPreview field. The HTML file is named after the
        /// list item ID, so ListItem must already be set. The intermediate HTML and zip files are
        /// deleted with errors ignored, and the text file remains.
        /// </summary>
        private void SaveMailPreviewOBSOLETE(IUploadContext uploadContext, UploadMailItem uploadMailItem, CancellationToken cancellationToken)
        {
            Boolean lockTaken = false;
            try
            {
                // The static globalSyncLock serializes this work across all service instances.
                // lockTaken tells the finally block whether Enter succeeded, so Exit is called
                // only for a lock that is actually held.
                Monitor.Enter(globalSyncLock, ref lockTaken);

                if (uploadContext.SPList.Fields["EmailCompressedHtmlPreview"] != null)
                {
                    String tempFolderPath = TempFolderHelper.CreateUniqueTempFolder();
                    String htmlFileName = Path.Combine(tempFolderPath, uploadMailItem.ListItem.Id + ".html");
                    String compressedFileName = htmlFileName + ".zip";
                    String textFileName = htmlFileName + ".txt";

                    using (OutlookItem outlookItem = OutlookItem.FromEntryId(uploadMailItem.OutlookItemInfo.EntryId))
                    {
                        outlookItem.SaveAsWebPage(htmlFileName);
                    }

                    GZipHelper.Compress(htmlFileName, compressedFileName);
                    String base64EncodedValue = Convert.ToBase64String(File.ReadAllBytes(compressedFileName));
                    File.WriteAllText(textFileName, base64EncodedValue);

                    uploadMailItem.PreviewFilePath = textFileName;

                    try
                    {
                        File.Delete(compressedFileName);
                        File.Delete(htmlFileName);
                    }
                    catch { }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(globalSyncLock);
                }
            }
        }

        #endregion SaveMailPreviewOBSOLETE

        #endregion Upload

        #region EnsureUtilityMethods

        /// <summary>
        /// Builds the list's root folder URL without a leading slash. For non-library lists with a
        /// context item it appends /Attachments/{item ID}, so /sites/a/Lists/Tasks with item 7
        /// gives sites/a/Lists/Tasks/Attachments/7.
        /// </summary>
        private String CreateRootFolderUrlForUploadContext(IUploadContext uploadContext)
        {
            String rootFolderUrl = uploadContext.SPList.NavigationModel.RootFolderUrl;

            if (!uploadContext.SPList.IsDocumentLibrary)
            {
                if (uploadContext.SPItem != null)
                {
                    rootFolderUrl += String.Format("/Attachments/{0}", uploadContext.SPItem.Id);
                }
            }

            rootFolderUrl = this.EnsureFolderUrl(rootFolderUrl);
            
            return rootFolderUrl;
        }

        /// <summary>
        /// Same construction, starting from the navigation URL instead of the root folder. Every
        /// LoadItems overload except the OLE one uses this URL as the target folder for new items.
        /// </summary>
        private String CreateFolderUrlForUploadContext(IUploadContext uploadContext)
        {
            String folderUrl = uploadContext.SPList.NavigationModel.Url;

            if (!uploadContext.SPList.IsDocumentLibrary)
            {
                if (uploadContext.SPItem != null)
                {
                    folderUrl += String.Format("/Attachments/{0}", uploadContext.SPItem.Id);
                }
            }

            folderUrl = this.EnsureFolderUrl(folderUrl);

            return folderUrl;
        }
        
        /// <summary>
        /// Strips exactly one leading slash, so //x becomes /x and a URL without a leading slash is
        /// returned unchanged.
        /// </summary>
        private String EnsureFolderUrl(String folderUrl)
        {
            String retVal = folderUrl;

            if (retVal.StartsWith("/"))
            {
                retVal = retVal.Remove(0, 1);
            }

            return retVal;
        }

        /// <summary>
        /// Turns null into an empty string, so callers can pass missing field values straight into
        /// XML text.
        /// </summary>
        private String EnsureXmlString(String value)
        {
            if (value == null)
                return String.Empty;

            return CreateValidXML(value);
        }

        /// <summary>
        /// &amp; is replaced first; otherwise the &amp; in entities added by the later replacements
        /// would be escaped a second time. Example: a&lt;b&amp;c becomes a&amp;lt;b&amp;amp;c.
        /// </summary>
        private String CreateValidXML(String strXML)
        {
            strXML = Regex.Replace(strXML, "&", "&amp;");
            strXML = Regex.Replace(strXML, "'", "&apos;");
            strXML = Regex.Replace(strXML, "<", "&lt;");
            strXML = Regex.Replace(strXML, ">", "&gt;");
            strXML = Regex.Replace(strXML, "\"", "&quot;");

         return strXML;
        }

        #endregion EnsureUtilityMethods

        #region IUploadService Members

        /// <summary>
        /// Builds items for file-system paths, sorted with the default string comparison so the
        /// top-level entries come in a stable order. Each path is walked recursively with no
        /// parent. Unlike the Outlook overloads, no EnsureUniqueNames pass runs here.
        /// </summary>
        public IUploadItemCollection LoadItems(IUploadContext uploadContext, System.Collections.Specialized.StringCollection fileList, CancellationToken cancellationToken)
        {
            UploadItemCollection uploadItems = new UploadItemCollection();

            String rootFolderUrl = this.CreateFolderUrlForUploadContext(uploadContext);

            String[] files = new String[fileList.Count];
            for (Int32 i = 0; i < fileList.Count; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                files[i] = fileList[i];
            }

            Array.Sort<String>(files);

            for (Int32 i = 0; i < files.Length; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                this.CreateUploadItemFromFileSystemObject(files[i], rootFolderUrl, null, uploadItems, cancellationToken);
            }

            return uploadItems;
        }

        /// <summary>
        /// Builds items for a selection of Outlook folders or items in one new temp folder,
        /// renaming invalid mail names straight away, and then renumbers duplicates.
        /// </summary>
        public IUploadItemCollection LoadItems(IUploadContext uploadContext, OutlookItemInfoCollection outlookItemInfos, CancellationToken cancellationToken)
        {
            UploadItemCollection uploadItems = new UploadItemCollection();

            String rootFolderUrl = this.CreateFolderUrlForUploadContext(uploadContext);
            String tempFolderPath = TempFolderHelper.CreateUniqueTempFolder();

            this.CreateUploadItemFromOutlookObject(uploadContext, outlookItemInfos, tempFolderPath, rootFolderUrl, null, uploadItems, cancellationToken);

            this.EnsureUniqueNames(uploadContext, uploadItems, cancellationToken);

            return uploadItems;
        }

        /// <summary>
        /// Walks the folder tree first with ResolveOutlookFolder, pausing briefly every few
        /// subfolders, then builds items from the same folder and renumbers duplicates. A cancel
        /// during the walk only stops the descent; the item builder's first token check then
        /// throws.
        /// </summary>
        public IUploadItemCollection LoadItems(IUploadContext uploadContext, OutlookFolderInfo outlookFolderInfo, CancellationToken cancellationToken)
        {
            String rootFolderUrl = this.CreateFolderUrlForUploadContext(uploadContext);
            String tempFolderPath = TempFolderHelper.CreateUniqueTempFolder();

            Object syncLocker = new Object();
            Int32 syncCounter = 0;
            Int32 syncTimeout = 100;
            Int32 syncLatency = 5;
            OutlookFolderInfo tmpOutlookFolderInfo = outlookFolderInfo;
            this.ResolveOutlookFolder(ref tmpOutlookFolderInfo, ref syncLocker, ref syncCounter, syncTimeout, syncLatency, cancellationToken);

            UploadItemCollection uploadItems = new UploadItemCollection();

            this.CreateUploadItemFromOutlookObject(uploadContext, tmpOutlookFolderInfo, tempFolderPath, rootFolderUrl, null, uploadItems, cancellationToken);

            this.EnsureUniqueNames(uploadContext, uploadItems, cancellationToken);

            return uploadItems;
        }

        /// <summary>
        /// Creates one UploadSharePointItem per source FileRef, all sharing one new temp folder.
        /// Nothing is downloaded yet, and no name checks or renumbering run here.
        /// </summary>
        public IUploadItemCollection LoadItems(IUploadContext uploadContext, ClipboardDocumentList listItemsDragData, CancellationToken token)
        {
            UploadItemCollection uploadItems = new UploadItemCollection();

            String tempFolderPath = TempFolderHelper.CreateUniqueTempFolder();
            String rootFolderUrl = this.CreateFolderUrlForUploadContext(uploadContext);

            foreach (String sourceFileRef in listItemsDragData.Items)
            {
                this.CreateUploadItemFromSharePointItem(sourceFileRef, listItemsDragData.WebServiceContract, tempFolderPath, rootFolderUrl, uploadItems, token);
            }

            return uploadItems;
        }

        /// <summary>
        /// Writes each OLE file to a shared temp folder and returns its items. The target is the
        /// navigation URL itself, without the Attachments segment that the other overloads add for
        /// non-library lists. Any exception, cancellation included, ends the loop silently and
        /// returns the items built so far.
        /// </summary>
        public IUploadItemCollection LoadItems(IUploadContext uploadContext, List<OleFile> oleFiles, CancellationToken token)
        {
            UploadItemCollection uploadItems = new UploadItemCollection();

            try
            {
                String tempFolderPath = TempFolderHelper.CreateUniqueTempFolder();
                String rootFolderUrl = this.EnsureFolderUrl(uploadContext.SPList.NavigationModel.Url);

                if (oleFiles != null)
                {
                    for (Int32 i = 0; i < oleFiles.Count; i++)
                    {
                        this.CreateUploadItemFromOleFile(oleFiles[i], tempFolderPath, rootFolderUrl, uploadItems, token);
                    }
                }
            }
            catch (Exception) { }

            return uploadItems;
        }

        /// <summary>
        /// Runs the check for one issue type. The name and path checks may rename items in place
        /// when automatic repair is configured, and the file check may rename .msg files. Any
        /// unlisted type throws NotSupportedException.
        /// </summary>
        public IUploadIssueCollection GetIssues(IUploadContext uploadContext, IUploadItemCollection uploadItems, UploadIssueType issueType, CancellationToken cancellationToken)
        {
            if (issueType == UploadIssueType.InvalidName)
            {
                return this.GetNameIssues(uploadContext, uploadItems, cancellationToken);
            }
            else if (issueType == UploadIssueType.InvalidPath)
            {
                return this.GetPathIssues(uploadContext, uploadItems, cancellationToken);
            }
            else if (issueType == UploadIssueType.FolderExists)
            {
                return this.GetFolderExistsIssues(uploadContext, uploadItems, cancellationToken);
            }
            else if (issueType == UploadIssueType.FileExists)
            {
                return this.GetFileExistsIssues(uploadContext, uploadItems, cancellationToken);
            }
            else if (issueType == UploadIssueType.MailPermission)
            {
                return this.GetMailPermissionIssues(uploadContext, uploadItems, cancellationToken);
            }
            else
            {
                throw new NotSupportedException("issueType");
            }
        }

        /// <summary>
        /// Applies each issue's repair by type and returns every issue, fixed or not. Any
        /// exception, including the NotSupportedException raised for MailPermission, counts as
        /// unfixed, and every unfixed issue is marked critical. Duplicate names are renumbered
        /// once, after all issues are processed.
        /// </summary>
        public IUploadIssueCollection FixIssues(IUploadContext uploadContext, IUploadItemCollection uploadItems, IUploadIssueCollection uploadIssues, CancellationToken cancellationToken)
        {
            IUploadIssueCollection uploadFixIssues = new UploadIssueCollection();

            foreach (IUploadIssue uploadIssue in uploadIssues)
            {
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    if (uploadIssue.Type == UploadIssueType.InvalidName)
                    {
                        uploadIssue.IsFixed = this.FixNameIssue(uploadContext, uploadIssue, cancellationToken);
                    }
                    else if (uploadIssue.Type == UploadIssueType.InvalidPath)
                    {
                        uploadIssue.IsFixed = this.FixPathIssue(uploadContext, uploadIssue, cancellationToken);
                    }
                    else if (uploadIssue.Type == UploadIssueType.FolderExists)
                    {
                        uploadIssue.IsFixed = this.FixFolderExistsIssue(uploadContext, uploadItems, uploadIssue, cancellationToken);
                    }
                    else if (uploadIssue.Type == UploadIssueType.FileExists)
                    {
                        uploadIssue.IsFixed = this.FixFileExistsIssue(uploadContext, uploadItems, uploadIssue, cancellationToken);
                    }
                    else
                    {
                        throw new NotSupportedException("uploadIssue.Type");
                    }
                }
                catch
                {
                    uploadIssue.IsFixed = false;
                }

                if (!uploadIssue.IsFixed)
                {
                    uploadIssue.IsCritical = true;
                }

                uploadFixIssues.Add(uploadIssue);
            }

            cancellationToken.ThrowIfCancellationRequested();
            this.EnsureUniqueNames(uploadContext, uploadItems, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            return uploadFixIssues;
        }

        /// <summary>
        /// Dispatches on the item's runtime type. File-system folders and Outlook folders both
        /// become SharePoint folders through CreateFolder. Any other type throws
        /// NotSupportedException.
        /// </summary>
        public void Upload(IUploadContext uploadContext, IUploadItem uploadItem, CancellationToken cancellationToken)
        {
            if (uploadItem is UploadFolderItem)
            {
                this.CreateFolder(uploadContext, uploadItem, cancellationToken);
            }
            else if (uploadItem is UploadFileItem)
            {
                this.UploadFile(uploadContext, (UploadFileItem)uploadItem, cancellationToken);
            }
            else if (uploadItem is UploadOutlookFolderItem)
            {
                this.CreateFolder(uploadContext, uploadItem, cancellationToken);
            }
            else if (uploadItem is UploadMailItem)
            {
                this.UploadMail(uploadContext, (UploadMailItem)uploadItem, cancellationToken);
            }
            else if (uploadItem is UploadSharePointItem)
            {
                this.UploadSharePointItem(uploadContext, (UploadSharePointItem)uploadItem, cancellationToken);
            }
            else
            {
                throw new NotSupportedException("Upload item type is not supported.");
            }
        }

        /// <summary>
        /// Returns uploaded files that still need user input. A file without an Error qualifies
        /// when its list item is checked out or when the list has at least one field the user can
        /// fill in. Such fields are shown in the edit form, are neither hidden nor read-only, and
        /// are not user, multi-line text or Title fields. Folders never qualify.
        /// </summary>
        public IUploadItemCollection GetEditableItems(IUploadContext uploadContext, IUploadItemCollection uploadItems, CancellationToken cancellationToken)
        {
            IUploadItemCollection editableItems = new UploadItemCollection();
            
            SPFieldCollection visibleFields = new SPFieldCollection();
            foreach (ISPField field in uploadContext.SPList.Fields)
            {
                if (field.ShowInEditForm && !field.Hidden && !field.ReadOnly)
                {
                    if (field.Type != SPFieldType.User && field.Type != SPFieldType.MultiLineText && !field.InternalName.Equals("Title", StringComparison.InvariantCultureIgnoreCase))
                    {
                        visibleFields.Add(field);
                    }
                }
            }
            
            foreach (IUploadItem uploadItem in uploadItems)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (!uploadItem.IsFolder && uploadItem.Error == null)
                {
                    // Precondition: every file item without an Error carries a ListItem from its
                    // upload.
                    if (uploadItem.ListItem.CheckedOut || visibleFields.Count > 0)
                    {
                        editableItems.Add(uploadItem);
                    }
                }
            }

            cancellationToken.ThrowIfCancellationRequested();

            return editableItems;
        }

        /// <summary>
        /// Looks the item up by its path; the upload and folder steps use it to fill ListItem.
        /// </summary>
        public ISPItem GetSPItemByFileRef(IUploadContext uploadContext, IUploadItem uploadItem, ISPFieldCollection fieldsToLoad, CancellationToken cancellationToken)
        {
            return this.SPListService.LoadItem(uploadContext.SPList, uploadItem.FileRef, fieldsToLoad, cancellationToken);
        }

        /// <summary>
        /// Returns null when the upload produced no list item; otherwise reloads that item by ID
        /// with the requested fields.
        /// </summary>
        public ISPItem GetSPItemById(IUploadContext uploadContext, IUploadItem uploadItem, ISPFieldCollection fieldsToLoad, CancellationToken cancellationToken)
        {
            if (uploadItem.ListItem != null)
            {
                return this.SPListService.LoadItemById(uploadContext.SPList, uploadItem.ListItem.Id, fieldsToLoad, cancellationToken);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Copies field values from the source item's list item onto the target's, then checks the
        /// target in when asked. Both upload items need ListItem set, as successful uploads leave
        /// it.
        /// </summary>
        public void CopyFileProperties(IUploadContext uploadContext, IUploadItem sourceUploadItem, IUploadItem targetUploadItem, Boolean checkInTargetItem, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            this.UpdateSPItem(uploadContext, sourceUploadItem.ListItem, targetUploadItem.ListItem, cancellationToken);

            if (checkInTargetItem)
            {
                cancellationToken.ThrowIfCancellationRequested();
                this.CheckInSPItem(uploadContext, targetUploadItem.ListItem, cancellationToken);
            }
        }

        /// <summary>
        /// Static, so one lock object is shared by every UploadService instance.
        /// </summary>
        private static Object globalSyncLock = new Object();

        /// <summary>
        /// Supplies a target item for non-library uploads when the context has none. With SPItemId
        /// set, it loads that item by ID. With GetLastCreatedSPItem set, it loads up to ten items
        /// authored by the current user, newest first, and takes the first. Otherwise it creates an
        /// empty item and parses it from the response. Any failure returns null, as does a document
        /// library or a context that already has an item. The item is returned, not stored in the
        /// context.
        /// </summary>
        public ISPItem CreateSPItemWhenMissing(IUploadContext uploadContext, CancellationToken cancellationToken)
        {
            ISPItem spItemCreated = null;

            if (!uploadContext.SPList.IsDocumentLibrary && uploadContext.SPItem == null)
            {
                try
                {
                    if (!String.IsNullOrWhiteSpace(uploadContext.SPItemId))
                    {
                        SPQuery query = new SPQuery();
                        // Matches the ID field against SPItemId, scoped RecursiveAll so that items
                        // in subfolders are found too.
                        query.WhereFields.Add(new SPQueryWhereField("Or", uploadContext.SPList.Fields["ID"], "ID", "Eq", uploadContext.SPItemId, String.Empty));
                        SPQueryOptions options = new SPQueryOptions();
                        options.Folder = this.EnsureFolderUrl(uploadContext.SPList.RootFolder);
                        options.IncludeMandatoryColumns = false;
                        options.ViewAttributes.Add("Scope", "RecursiveAll");

                        cancellationToken.ThrowIfCancellationRequested();
                        ISPItemCollection spItems = this.SPListService.LoadItems(uploadContext.SPList, null, query, options, uploadContext.SPList.Fields, Int32.MaxValue.ToString(), null, cancellationToken);

                        if (spItems != null && spItems.Count > 0)
                        {
                            spItemCreated = spItems[0];
                        }
                    }
                    else if (uploadContext.GetLastCreatedSPItem)
                    {
                        SPQuery query = new SPQuery();
                        // The CAML UserID element stands for the calling user, so the query keeps
                        // only items created by that user.
                        query.WhereFields.Add(new SPQueryWhereField("And", uploadContext.SPList.Fields["Author"], "Integer", "Eq", String.Empty, "<UserID Type=\"Integer\" xmlns=\"http://schemas.microsoft.com/sharepoint/soap/\" />"));
                        query.OrderByFields.Add(new SPQueryOrderByField { Ascending = false, Field = uploadContext.SPList.Fields["Created"] });
                        SPQueryOptions options = new SPQueryOptions();
                        options.Folder = this.EnsureFolderUrl(uploadContext.SPList.RootFolder);
                        options.IncludeMandatoryColumns = false;
                        options.ViewAttributes.Add("Scope", "RecursiveAll");

                        cancellationToken.ThrowIfCancellationRequested();
                        ISPItemCollection spItems = this.SPListService.LoadItems(uploadContext.SPList, null, query, options, uploadContext.SPList.Fields, "10", null, cancellationToken);
                        
                        if (spItems != null && spItems.Count > 0)
                        {
                            spItemCreated = spItems[0];
                        }
                    }
                    else
                    {
                        XmlDocument xmlDocument = new XmlDocument();
                        XmlNode xmlNodeElement = xmlDocument.CreateNode(XmlNodeType.Element, "Batch", "");

                        XmlAttribute xmlAttributeOnError = xmlDocument.CreateAttribute("OnError");
                        XmlAttribute xmlAttributeListVersion = xmlDocument.CreateAttribute("ListVersion");
                        xmlNodeElement.Attributes.Append(xmlAttributeOnError);
                        xmlNodeElement.Attributes.Append(xmlAttributeListVersion);
                        xmlNodeElement.Attributes["OnError"].Value = "Continue";
                        xmlNodeElement.Attributes["ListVersion"].Value = "1";
                    
                        // A New method with no other fields creates an item without setting any
                        // values from this call.
                        String innerNodeXml = @"<Method ID='1' Cmd='New'>
                                <Field Name='ID'>New</Field>
                                </Method>";
                
                        xmlNodeElement.InnerXml = innerNodeXml;

                        cancellationToken.ThrowIfCancellationRequested();
                        XmlNode xmlNodeResult = this.SPListService.UpdateListItems(uploadContext.SPList, xmlNodeElement, cancellationToken);

                        xmlDocument.LoadXml(xmlNodeResult.OuterXml);

                        if (xmlDocument.GetElementsByTagName("ErrorCode") != null && xmlDocument.GetElementsByTagName("ErrorCode").Count > 0)
                        {
                            String errorId = xmlDocument.GetElementsByTagName("ErrorCode").Item(0).InnerText;
                            // Any code containing 0x000, such as 0x00000000, counts as success,
                            // and the first row of the response becomes the returned item.
                            if (errorId.Contains("0x000"))
                            {
                                spItemCreated = new SPItemCollection(uploadContext.SPList, null, uploadContext.SPList.Fields, xmlNodeResult)[0];
                            }
                        }
                    }
                }
                catch { }
            }

            return spItemCreated;
        }

        #endregion
    }
}
