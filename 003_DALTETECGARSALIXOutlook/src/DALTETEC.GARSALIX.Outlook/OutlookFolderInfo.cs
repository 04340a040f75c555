/*
 * Wraps an Outlook folder in a plain snapshot of its entry ID, name and paths, and lists its
 * subfolders and items on demand. FromOutlookFolderPath resolves a textual path by walking the
 * session's stores and folder tree, copies the found folder's properties through SetProperties,
 * then releases the COM folder. The snapshot keeps no COM reference. GetSubFolderInfos and
 * GetItemInfos therefore each fetch the folder again by EntryId from the current session, and
 * release the COM objects they hold in finally blocks.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Outlook.Utilities;
using Exception = System.Exception;

namespace DALTETEC.GARSALIX.Outlook
{
    public class OutlookFolderInfo
    {
        #region Constructor

        /// <summary>
        /// Private, so instances come only from the factory methods, which fill the properties
        /// through SetProperties.
        /// </summary>
        private OutlookFolderInfo()
        {
            
        }

        #endregion

        #region Properties

        public Guid InstanceId { get; private set; }

        public string EntryId { get; private set; }

        public string Name { get; private set; }

        public string FullPath { get; private set; }

        /// <summary>
        /// FullPath with any drive-letter prefix removed by BuildPath; for a folder path that
        /// starts with two backslashes it equals FullPath.
        /// </summary>
        public string Path { get; private set; }

        #endregion

        #region Creator

        /// <summary>
        /// Throws ArgumentNullException through SetProperties when outlookFolder is null. The
        /// caller keeps ownership of the COM folder and must release it.
        /// </summary>
        public static OutlookFolderInfo FromOutlookFolder(Folder outlookFolder)
        {
            OutlookFolderInfo outlookFolderInfo = new OutlookFolderInfo();
            outlookFolderInfo.SetProperties(outlookFolder);

            return outlookFolderInfo;
        }

        /// <summary>
        /// Tries the path with its drive-letter prefix stripped first, then falls back to the raw
        /// path. Returns null when neither resolves, because ResolveOutlookFolder logs and swallows
        /// its own errors.
        /// </summary>
        public static OutlookFolderInfo FromOutlookFolderPath(string outlookFolderPath)
        {
            OutlookFolderInfo outlookFolderInfo = null;

            Folder outlookFolder = null;
            try
            {
                string folderPath = BuildPath(outlookFolderPath);
                
                outlookFolder = ResolveOutlookFolder(folderPath);

                if (outlookFolder == null)
                {
                    outlookFolder = ResolveOutlookFolder(outlookFolderPath);
                }
                
                if (outlookFolder != null)
                {
                    outlookFolderInfo = OutlookFolderInfo.FromOutlookFolder(outlookFolder);
                }
            }
            finally
            {
                // The folder is only read while its properties are copied, so it is released here
                // whether or not wrapping succeeded.
                if (outlookFolder != null)
                {
                    if (Marshal.IsComObject(outlookFolder)) Marshal.ReleaseComObject(outlookFolder);
                    outlookFolder = null;
                }
            }

            return outlookFolderInfo;
        }

        public OutlookFolderInfoCollection GetSubFolderInfos()
        {
            OutlookFolderInfoCollection outlookFolderInfos = new OutlookFolderInfoCollection();

            Folder outlookFolder = null;
            Folders subFolders = null;

            try
            {
                // Exceptions from this lookup are not caught here and reach the caller, unlike in
                // GetItemInfos.
                outlookFolder =
                    MapiUtility.Current.CurrentApplication.Session.GetFolderFromID(this.EntryId) as Folder;

                if (outlookFolder != null)
                {
                    subFolders = outlookFolder.Folders;

                    // Count is read once. Outlook collections are indexed from 1, so the loop runs
                    // from 1 through Count inclusive.
                    int subFolderCount = subFolders.Count;
                    for (int i = 1; i <= subFolderCount; i++)
                    {
                        Folder subFolder = null;
                        
                        try
                        {
                            // A child that is not a Folder yields null, which makes
                            // FromOutlookFolder throw; the empty catch then skips that child and
                            // the loop goes on.
                            subFolder = subFolders[i] as Folder;

                            outlookFolderInfos.Add(FromOutlookFolder(subFolder));
                        }
                        catch {}
                        finally
                        {
                            if (subFolder != null)
                            {
                                if (Marshal.IsComObject(subFolder)) Marshal.ReleaseComObject(subFolder);
                                subFolder = null;
                            }
                        }
                    }
                }
            }
            finally
            {
                if (outlookFolder != null)
                {
                    if (Marshal.IsComObject(outlookFolder)) Marshal.ReleaseComObject(outlookFolder);
                    outlookFolder = null;
                }

                if (subFolders != null)
                {
                    if (Marshal.IsComObject(subFolders)) Marshal.ReleaseComObject(subFolders);
                    subFolders = null;
                }
            } 

            return outlookFolderInfos;
        }

        public OutlookItemInfoCollection GetItemInfos()
        {
            OutlookItemInfoCollection outlookItemInfos = new OutlookItemInfoCollection();

            Folder outlookFolder = null;
            Items items = null;

            try
            {
                outlookFolder =
                    MapiUtility.Current.CurrentApplication.Session.GetFolderFromID(this.EntryId) as Folder;

                if (outlookFolder != null)
                {
                    items = outlookFolder.Items;

                    // Same 1-based loop as in GetSubFolderInfos. An item that FromOutlookItem
                    // turns into null or an exception is left out, and each fetched item is
                    // released in finally.
                    int itemCount = items.Count;
                    for (int i = 1; i <= itemCount; i++)
                    {
                        object item = items[i];

                        try
                        {
                            OutlookItemInfo outlookItemInfo = OutlookItemInfo.FromOutlookItem(item);
                            if (outlookItemInfo != null)
                            {
                                outlookItemInfos.Add(outlookItemInfo);
                            }
                        }
                        catch {}
                        finally
                        {
                            if (item != null)
                            {
                                if (Marshal.IsComObject(item)) Marshal.ReleaseComObject(item);
                                item = null;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // A failure outside the per-item handling, such as in the folder lookup, is
                // logged, and the items gathered so far are still returned.
                Logger.Current.Log(exception.ToString(), Category.Exception, Priority.High);
            }
            finally
            {
                if (outlookFolder != null)
                {
                    if (Marshal.IsComObject(outlookFolder)) Marshal.ReleaseComObject(outlookFolder);
                    outlookFolder = null;
                }

                if (items != null)
                {
                    if (Marshal.IsComObject(items)) Marshal.ReleaseComObject(items); 
                    items = null;
                }
            }

            return outlookItemInfos;
        }

        #endregion

        #region Supporting methods

        /// <summary>
        /// Removes everything up to and including the colon when the path does not start with two
        /// backslashes and contains a colon-backslash. For example, "C:\Data\Inbox" has ":\" at
        /// index 1, so Remove(0, 2) gives "\Data\Inbox". Any exception, such as one from a null
        /// path, yields null.
        /// </summary>
        private static string BuildPath(string fullPath)
        {
            try
            {
                string path = null;
                string driveLetterSearchString = @":\";
                if (!fullPath.StartsWith(@"\\") && fullPath.Contains(driveLetterSearchString))
                {
                    // Remove drive letter
                    path = fullPath.Remove(0, fullPath.IndexOf(driveLetterSearchString) + 1);
                }
                else
                {
                    path = fullPath;
                }

                return path;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Walks the path one segment at a time. Two leading backslashes are dropped and the rest
        /// is split on backslash, so "\\Mailbox\Inbox\Sub" becomes Mailbox, Inbox and Sub. The
        /// first segment is looked up by name among the session's top-level folders, and each later
        /// segment in the current folder's Folders. Errors are logged and return null.
        /// </summary>
        private static Folder ResolveOutlookFolder(string folderPath)
        {
            Folder folder;

            string pathSeparator = @"\";

            try
            {
                // Remove leading backslashes
                if (folderPath.StartsWith(@"\\"))
                {
                    folderPath = folderPath.Remove(0, 2);
                }

                // Resolve the outlookFolder-Path
                string[] folders = folderPath.Split(pathSeparator.ToCharArray());
                // Start with root entry
                folder = MapiUtility.Current.CurrentApplication.Session.Folders[folders[0]] as Folder;

                if (folder != null)
                {
                    // Go to the outlookFolder
                    for (int folderIndex = 1; folderIndex <= folders.GetUpperBound(0); folderIndex++)
                    {
                        // Each intermediate Folders collection is released right after its lookup,
                        // in finally so that this also happens when the indexer throws.
                        Folders subFolders = folder.Folders;

                        try
                        {
                            folder = subFolders[folders[folderIndex]] as Folder;

                            // Stops at the first segment that gives no Folder; folder is then null
                            // and is returned as such.
                            if (folder == null)
                                break;
                        }
                        finally
                        {
                            if (Marshal.IsComObject(subFolders)) Marshal.ReleaseComObject(subFolders);
                            subFolders = null;
                        }
                    }
                }

                return folder;
            }
            catch (Exception exception)
            {
                Logger.Current.Log(exception.ToString(), Category.Exception, Priority.High);
                return null;
            }
        }

        private void SetProperties(Folder outlookFolder)
        {
            if (outlookFolder == null)
                throw new ArgumentNullException("outlookFolder");

            this.EntryId = outlookFolder.EntryID;
            this.Name = outlookFolder.Name;
            this.FullPath = outlookFolder.FolderPath;
            // Path is derived from FullPath, so it must be assigned after FullPath.
            this.Path = BuildPath(this.FullPath);
        }

        #endregion
    }
}
