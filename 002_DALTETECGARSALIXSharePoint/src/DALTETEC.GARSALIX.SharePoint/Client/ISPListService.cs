using System;
using System.Threading;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Service to access SharePoint list resources: lists, views, items, attachments and content types.
    /// </summary>
    public interface ISPListService
    {
        /// <summary>
        /// Loads the list object and, on request, its default view and its views.
        /// </summary>
        void LoadList(ISPNavigationElement navigation, ISPFieldProvider fieldProvider, bool loadDefaultView, bool loadViews, out ISPList list, out ISPView defaultView, out ISPViewCollection views, CancellationToken cancellationToken);

        /// <summary>
        /// Loads the views of a list.
        /// </summary>
        ISPViewCollection LoadViews(ISPList spList, CancellationToken cancellationToken);

        /// <summary>
        /// Loads the properties of a view.
        /// </summary>
        void LoadView(ISPList spList, ISPView spView, CancellationToken cancellationToken);

        /// <summary>
        /// Loads the items of a list using a view and a query.
        /// </summary>
        ISPItemCollection LoadItems(ISPList list, ISPView view, ISPQuery viewQuery, ISPQueryOptions viewQueryOptions, ISPFieldCollection viewFields, string rowLimit, string webId, CancellationToken cancellationToken);

        /// <summary>
        /// Loads the item having the specified file reference.
        /// </summary>
        ISPItem LoadItem(ISPList list, string fileRef, ISPFieldCollection fieldsToLoad, CancellationToken cancellationToken);

        /// <summary>
        /// Loads the item having the specified identifier.
        /// </summary>
        ISPItem LoadItemById(ISPList list, string itemId, ISPFieldCollection fieldsToLoad, CancellationToken cancellationToken);

        /// <summary>
        /// Loads the value of one field of an item.
        /// </summary>
        string LoadItemValue(ISPList list, string itemId, string fieldName, CancellationToken cancellationToken);

        /// <summary>
        /// Finds the items in the specified list using the specified search criteria.
        /// </summary>
        ISPSearchResultCollection FindItems(ISPList spList, ISPSearchCriteria spSearchCriteria, CancellationToken cancellationToken);

        /// <summary>
        /// Returns the attachment collection of an item.
        /// </summary>
        ISPAttachmentCollection LoadAttachments(ISPList spList, ISPItem spItem, CancellationToken cancellationToken);

        /// <summary>
        /// Deletes the specified attachment.
        /// </summary>
        bool DeleteAttachment(ISPList spList, ISPItem spItem, ISPAttachment spAttachment, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the recent documents of the current user.
        /// </summary>
        ISPRecentDocumentCollection GetRecentDocuments(string webUrl, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the preview URL of a document.
        /// </summary>
        string GetDocumentPreviewUrl(ISPList spList, ISPItem spItem, CancellationToken cancellationToken);

        /// <summary>
        /// Updates list items in the specific list.
        /// </summary>
        XmlNode UpdateListItems(ISPList list, XmlNode updates, CancellationToken cancellationToken);

        /// <summary>
        /// Checks out a file of the specified list.
        /// </summary>
        bool CheckOutFile(ISPList spList, string fileUrl, bool checkOutToLocal, CancellationToken cancellationToken);

        /// <summary>
        /// Checks in a file of the specified list.
        /// </summary>
        bool CheckInFile(ISPList spList, ISPItem spItem, string comment, string checkInType, CancellationToken cancellationToken);

        /// <summary>
        /// Cancels the checkout for a file in the specified list.
        /// </summary>
        bool UndoCheckOutFile(ISPList spList, ISPItem spItem, CancellationToken cancellationToken);

        /// <summary>
        /// Loads the content types of a list.
        /// </summary>
        ISPContentTypeCollection LoadContentTypes(ISPList spList, CancellationToken cancellationToken);

        /// <summary>
        /// Maps the items to their icons.
        /// </summary>
        void MapToIcons(ISPList spList, ISPView spView, ISPItemCollection spItems, bool useLargeIcon, int timeout, CancellationToken cancellationToken);

        /// <summary>
        /// Checks whether the current user has the specified permissions on a list.
        /// </summary>
        bool CheckPermissions(string webUrl, Guid listId, PermissionKind permissionsKind, CancellationToken cancellationToken);

        /// <summary>
        /// Extends a library to a mail library.
        /// </summary>
        bool ExtendToMailLibrary(string webUrl, Guid listId, XmlDocument fieldMappingsXml, CancellationToken cancellationToken);
    }
}
