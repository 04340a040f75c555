/*
 * String keys for the list features, one constant per command such as copy, email, delete, upload,
 * check-in or opening a workspace, grouped by kind. The values are plain strings and every one
 * ends in "Feature", so a caller passing one as a featureId must match it exactly.
 */
using System;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features
{
    public static class BuiltInListFeatureId
    {
        public const String CopyDocuments = "CopyDocumentsFeature";
        public const String CopyHyperlinks = "CopyHyperlinksFeature";

        public const String DragDocuments = "DragDocumentsFeature";
        public const String PasteDocuments = "PasteDocumentsFeature";

        /// <summary>
        /// The constant is named Delete, but its key reads DeleteItemsFeature, so use the constant
        /// rather than retyping the string.
        /// </summary>
        public const String Delete = "DeleteItemsFeature";
        public const String DownloadDocuments = "DownloadDocumentsFeature";

        public const String EmailDocuments = "EmailDocumentsFeature";
        public const String EmailHyperlinks = "EmailHyperlinksFeature";

        public const String EditItem = "EditItemFeature";
        public const String NewItem = "NewItemFeature";
        public const String ViewItem = "ViewItemFeature";

        public const String OpenDocumentOrFolder = "OpenDocumentOrFolderFeature";
        public const String EmailPreview = "EmailPreviewFeature";

        public const String Upload = "UploadFeature";

        public const String CheckInDocuments = "CheckInDocumentsFeature";
        public const String CheckOutDocuments = "CheckOutDocumentsFeature";
        public const String DiscardCheckOutDocuments = "DiscardCheckOutDocumentsFeature";

        public const String OpenWorkspace = "OpenWorkspaceFeature";
        public const String ReloadWorkspace = "ReloadWorkspaceFeature";
    }
}
