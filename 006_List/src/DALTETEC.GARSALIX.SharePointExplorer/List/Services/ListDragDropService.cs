/*
 * Decides whether dragged or pasted data is something a list can take, and turns it into the
 * object the upload workspace receives. DragOver and ConvertDataObject test the same formats in
 * the same order: copied SharePoint documents, Outlook mails, an Outlook folder, file-system
 * paths, then virtual files. When several are present, the first match in that order is the one
 * converted. Drop reruns DragOver, converts, and hands any non-null result to
 * IListWorkspaceService, which it fetches through the service locator. Outlook mails are never
 * read from the data object: only their format is checked, and the items come from the active
 * Outlook explorer's selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.DragDrop;
using DALTETEC.GARSALIX.Infrastructure.DragDrop.Ole;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Outlook;
using DALTETEC.GARSALIX.Outlook.Core;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.WebServices;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Clipboard.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Services
{
    /// <summary>
    /// Tells whether dragged or pasted data can be uploaded to a list, and turns it into the source the upload
    /// loader reads: copied SharePoint documents (<see cref="ClipboardDocumentList"/>), Outlook mails
    /// (<see cref="OutlookItemInfoCollection"/>), an Outlook folder (<see cref="OutlookFolderInfo"/>), files and folders
    /// of the file system (<see cref="StringCollection"/>) or virtual files (a list of <see cref="OleFile"/>).
    /// </summary>
    internal sealed class ListDragDropService : IListDragDropService
    {
        #region Formats

        /// <summary>
        /// Format names checked with GetDataPresent; the two file group descriptor names are the
        /// ANSI and wide-character variants of the same virtual-file data.
        /// </summary>
        private const string OutlookMessagesFormat = "RenPrivateMessages";
        private const string OutlookSourceFolderFormat = "RenPrivateSourceFolder";
        private const string FileGroupDescriptorFormat = "FileGroupDescriptor";
        private const string FileGroupDescriptorWFormat = "FileGroupDescriptorW";

        /// <summary>
        /// The full type name serves as the clipboard format name, so reading only works when the
        /// data was set under exactly this string.
        /// </summary>
        private static readonly string ClipboardDocumentListFormat = typeof(ClipboardDocumentList).FullName;

        #endregion

        #region IListDragDropService Members

        /// <summary>
        /// Only reports Copy or None; the caller gets no other effect, whatever the data holds.
        /// </summary>
        public DragDropEffects DragOver(ISPNavigationElement spNavigation, DataObject dataObject)
        {
            if (spNavigation == null || dataObject == null)
            {
                return DragDropEffects.None;
            }

            // Any exception from probing the formats is logged and the drop is refused with None
            // rather than passed on to the drag loop.
            try
            {
                if (dataObject.GetDataPresent(ClipboardDocumentListFormat)
                    || dataObject.GetDataPresent(OutlookMessagesFormat)
                    || IsOutlookFolder(dataObject)
                    || dataObject.GetDataPresent(DataFormats.FileDrop)
                    || dataObject.GetDataPresent(FileGroupDescriptorWFormat)
                    || dataObject.GetDataPresent(FileGroupDescriptorFormat))
                {
                    return DragDropEffects.Copy;
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Medium);
            }

            return DragDropEffects.None;
        }

        public void Drop(ISPNavigationElement spNavigation, DataObject dataObject, FrameworkElement originalSource)
        {
            // Drop repeats the DragOver check so a drop with missing navigation or unsupported
            // data ends here, before anything is converted.
            if (this.DragOver(spNavigation, dataObject) == DragDropEffects.None)
            {
                return;
            }

            var data = this.ConvertDataObject(dataObject);
            // A null result means nothing was convertible, for example copied documents whose
            // bytes were neither a byte array nor a MemoryStream; then no workspace is opened.
            if (data != null)
            {
                var listWorkspaceService = ServiceLocator.Current.GetInstance<IListWorkspaceService>();
                listWorkspaceService.OpenWorkspaceAndUploadData(spNavigation, originalSource, data);
            }
        }

        public object ConvertDataObject(DataObject dataObject)
        {
            if (dataObject == null)
            {
                return null;
            }

            // The order of these checks sets precedence: if a data object carries both file paths
            // and file group descriptors, the file paths win.
            if (dataObject.GetDataPresent(ClipboardDocumentListFormat))
            {
                return GetClipboardDocumentList(dataObject);
            }

            if (dataObject.GetDataPresent(OutlookMessagesFormat))
            {
                return GetOutlookSelection();
            }

            if (IsOutlookFolder(dataObject))
            {
                // The folder path is read from the plain text of the data object, which
                // IsOutlookFolder has already required to be present.
                return OutlookFolderInfo.FromOutlookFolderPath(dataObject.GetText());
            }

            if (dataObject.GetDataPresent(DataFormats.FileDrop))
            {
                return dataObject.GetFileDropList();
            }

            if (dataObject.GetDataPresent(FileGroupDescriptorWFormat) || dataObject.GetDataPresent(FileGroupDescriptorFormat))
            {
                return GetOleFiles(dataObject);
            }

            return null;
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// An Outlook folder dragged from the folder pane: the source folder format with the folder path as text, no mails.
        /// </summary>
        private static bool IsOutlookFolder(DataObject dataObject)
        {
            // Excluding the messages format keeps a drag of mails, which also carries the source
            // folder, from being taken as a folder drag.
            return dataObject.GetDataPresent(OutlookSourceFolderFormat)
                && !dataObject.GetDataPresent(OutlookMessagesFormat)
                && dataObject.ContainsText();
        }

        /// <summary>
        /// Reads back the documents copied by the clipboard service (the serialized bytes it set).
        /// </summary>
        private static ClipboardDocumentList GetClipboardDocumentList(DataObject dataObject)
        {
            // Depending on how the data came across, GetData returns the raw bytes or a
            // MemoryStream; both are reduced to one byte array here.
            var data = dataObject.GetData(ClipboardDocumentListFormat);

            var bytes = data as byte[];
            var stream = data as MemoryStream;
            if (bytes == null && stream != null)
            {
                bytes = stream.ToArray();
            }

            // Only these three types may appear in the serialized graph; any other type makes
            // deserialization throw a SerializationException, which this method does not catch.
            return ObjectConverter.ByteArrayToObject(bytes, typeof(ClipboardDocumentList), typeof(List<string>), typeof(WebServiceContract)) as ClipboardDocumentList;
        }

        /// <summary>
        /// Outlook mails are dragged from the active explorer: its selection holds them.
        /// </summary>
        private static OutlookItemInfoCollection GetOutlookSelection()
        {
            var safeApplication = ServiceLocator.Current.GetInstance<ISafeApplication>();
            var safeExplorer = safeApplication.Explorers.GetActiveExplorer();
            if (safeExplorer == null || safeExplorer.OutlookExplorer == null)
            {
                return null;
            }

            // The explorer object itself is not released here; only the Selection obtained below
            // is.
            object outlookExplorer = safeExplorer.OutlookExplorer;
            Microsoft.Office.Interop.Outlook.Selection selection = null;
            try
            {
                // Explorer.Selection, bound by name through IDispatch.
                selection = outlookExplorer.GetType().InvokeMember("Selection", BindingFlags.GetProperty, null, outlookExplorer, null)
                    as Microsoft.Office.Interop.Outlook.Selection;

                return selection != null ? OutlookItemInfoCollection.FromOutlookSelection(selection) : null;
            }
            finally
            {
                // Releasing in finally runs after FromOutlookSelection has finished reading the
                // selection, and also when it throws, so the COM reference does not linger.
                if (selection != null && Marshal.IsComObject(selection))
                {
                    Marshal.ReleaseComObject(selection);
                }
            }
        }

        /// <summary>
        /// Virtual files (file group descriptor and file contents), e.g. attachments dragged from a mail.
        /// </summary>
        private static List<OleFile> GetOleFiles(DataObject dataObject)
        {
            // With no file names the method returns this empty list, not null, so Drop still
            // passes it on to the upload.
            var oleFiles = new List<OleFile>();

            using (var extractor = new OleDataObjectExtractor(dataObject))
            {
                var fileNames = extractor.GetFileNames();
                if (fileNames == null)
                {
                    return oleFiles;
                }

                for (int index = 0; index < fileNames.Length; index++)
                {
                    // File names and contents are paired by index; each content stream is disposed
                    // as soon as its bytes are copied, and a missing stream gives an empty file
                    // rather than a skipped one.
                    using (var content = extractor.GetFileContent(index))
                    {
                        oleFiles.Add(new OleFile
                        {
                            Name = fileNames[index],
                            Content = content != null ? content.ToArray() : new byte[0]
                        });
                    }
                }
            }

            return oleFiles;
        }

        #endregion
    }
}
