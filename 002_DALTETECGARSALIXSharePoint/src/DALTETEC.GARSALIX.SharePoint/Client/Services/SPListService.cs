using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePoint.WebServices;
using DALTETEC.GARSALIX.SharePoint.WebServices.Lists;
using DALTETEC.GARSALIX.SharePoint.WebServices.Search;
using DALTETEC.GARSALIX.SharePoint.WebServices.Views;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using System.Threading;
using DALTETEC.GARSALIX.SharePoint.Sx;
using DALTETEC.GARSALIX.Infrastructure.Localization;

namespace DALTETEC.GARSALIX.SharePoint.Client.Services
{
    /// <summary>
    /// Service to access SharePoint list resources
    /// </summary>
    public class SPListService : ISPListService
    {
        #region Variables

        /// <summary>
        /// Hands out SOAP proxies (Lists, Views, QueryService) and a plain web client for a service
        /// contract, and decides through TryHandleServiceException whether a failed call is tried
        /// again; it is the only constructor argument checked for null.
        /// </summary>
        private IWebServiceLocator webServiceLocator;
        /// <summary>
        /// Read on every call to fill UserLanguages of each SxDataServiceRequestOptions built in
        /// this class, so a null value given to the constructor only fails once the first Sx
        /// request is prepared.
        /// </summary>
        private ILocalizationService localizationService;
        /// <summary>
        /// Sx data service used for list loading, field display names, permission checks, recent
        /// documents, icon mapping, mail library extension and preview URLs; the other operations
        /// go through the SOAP or REST endpoints.
        /// </summary>
        private SxDataService sxDataService;

        #endregion

        #region Constructors

        /// <summary>
        /// SPListService constructor
        /// </summary>
        /// <param name="webServiceLocator">An <see cref="IWebServiceLocator"/>object.</param>
        public SPListService(IWebServiceLocator webServiceLocator, ILocalizationService localizationService, SxDataService sxDataService)
        {
            // Only the locator is guarded here; localizationService and sxDataService are stored
            // as given and are first dereferenced when an Sx request is built.
            if (webServiceLocator == null)
            {
                throw new ArgumentNullException("webServiceLocator");
            }

            this.webServiceLocator = webServiceLocator;
            this.localizationService = localizationService;
            this.sxDataService = sxDataService;
        }

        #endregion

        #region ISPListService Members

        #region Laod Operations

        /// <summary>
        /// Loads the list object.
        /// </summary>
        /// <param name="navigation">An <see cref="ISPNavigationElement"/> object</param>
        /// <param name="fieldProvider">An <see cref="ISPFieldProvider"/> object. Used to initialize list' fields.</param>
        /// <param name="loadDefaultView">true to also load the default view of the list; otherwise, false.</param>
        /// <param name="loadViews">true to also load the views of the list; otherwise, false.</param>
        /// <param name="list">An output parameters. The loaded list.</param>
        /// <param name="defaultView">An output parameters. The loaded default view; otherwise, null if <paramref name="loadDefaultView"/> is set to <c>false</c>.</param>
        /// <param name="views">An output parameters. An <see cref="ISPViewCollection"/> object containing the loaded views; otherwise, null if <paramref name="loadViews"/> is set to <c>false</c>.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        public void LoadList(ISPNavigationElement navigation, ISPFieldProvider fieldProvider, bool loadDefaultView, bool loadViews, out ISPList list, out ISPView defaultView, out ISPViewCollection views, CancellationToken cancellationToken)
        {
            // Goes to the overload that tries the Sx service first and falls back to the Lists
            // SOAP service, loading the default view and the views only when the flags ask for
            // them.
            LoadListInternal(navigation, fieldProvider, loadDefaultView, loadViews, out list, out defaultView, out views, cancellationToken);
            // A last check after all outputs are assigned, so a cancellation requested while the
            // final remote call was finishing still surfaces as OperationCanceledException instead
            // of returning the loaded objects.
            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Loads the views of a list
        /// </summary>
        /// <param name="spList">An <see cref="ISPList"/> object.</param>
        /// <returns>An <see cref="ISPViewCollection"/>objects.</returns>
        public ISPViewCollection LoadViews(ISPList spList, CancellationToken cancellationToken)
        {
            // Always asks the Views SOAP service and builds a new collection from its response,
            // independent of the Sx path used by LoadList.
            return LoadViewsInternal(spList, cancellationToken);
        }

        /// <summary>
        /// Loads a view of a list.
        /// </summary>
        /// <param name="spList">An <see cref="ISPList"/> object.</param>
        /// <param name="spView">An <see cref="ISPView"/> object representing the view to load.</param>
        public void LoadView(ISPList spList, ISPView spView, CancellationToken cancellationToken)
        {
            // Fills the passed view object in place through UpdateProperties with the server's
            // full view definition; nothing new is returned to the caller.
            LoadViewInternal(spList, spView, cancellationToken);
        }

        /// <summary>
        /// Loads the items from a list
        /// </summary>
        public ISPItemCollection LoadItems(ISPList list, ISPView view, ISPQuery viewQuery, ISPQueryOptions viewQueryOptions, ISPFieldCollection viewFields, string rowLimit, string webId, CancellationToken cancellationToken)
        {
            // Null arguments have fallbacks inside the helper: no query means the view's query, no
            // options means options targeting the list's navigation folder, no fields means the
            // view's or the list's fields, and a blank row limit takes the view's RowLimit.
            return LoadItemsInternal(list, view, viewQuery, viewQueryOptions, viewFields, rowLimit, webId, cancellationToken);
        }

        /// <summary>
        /// Loads the list item identified by its file url.
        /// </summary>
        /// <param name="list">An <see cref="ISPList"/> object.</param>
        /// <param name="fileRef">A string representinf the item file url.</param>
        /// <param name="fieldsToLoad">An <see cref="ISPFieldCollection"/> object representing the fields to load.</param>
        /// <returns>An <see cref="ISPItem"/> object.</returns>
        public ISPItem LoadItem(ISPList list, string fileRef, ISPFieldCollection fieldsToLoad, CancellationToken cancellationToken)
        {
            // Returns null instead of throwing when the first matching row does not carry exactly
            // this file reference, ignoring case and a leading slash.
            return LoadItemInternal(list, fileRef, fieldsToLoad, cancellationToken);
        }

        /// <summary>
        /// Loads the list item identified by its id.
        /// </summary>
        /// <param name="list">An <see cref="ISPList"/> object.</param>
        /// <param name="itemId">A string representing the item id.</param>
        /// <param name="fieldsToLoad">An <see cref="ISPFieldCollection"/> object representing the fields to load.</param>
        /// <returns>An <see cref="ISPItem"/> object.</returns>
        public ISPItem LoadItemById(ISPList list, string itemId, ISPFieldCollection fieldsToLoad, CancellationToken cancellationToken)
        {
            // Returns null when no item with this id comes back; if the server answers the
            // requested fields with a SOAP fault, the item is located again through its FileRef.
            return LoadItemByIdInternal(list, itemId, fieldsToLoad, cancellationToken);
        }

        /// <summary>
        /// Finds the items in the specified list using the specified search criteria.
        /// </summary>
        /// <param name="spList">An <see cref="ISPList"/> object.</param>
        /// <param name="spSearchCriteria">An <see cref="ISPSearchCriteria"/> object.</param>
        /// <returns>An <see cref="ISPSearchResultCollection"/> objects containing the search results.</returns>
        public ISPSearchResultCollection FindItems(ISPList spList, ISPSearchCriteria spSearchCriteria, CancellationToken cancellationToken)
        {
            // The helper picks the search technology from the list's server major version: below
            // 15 the SOAP query service with a keyword query packet, otherwise the REST search
            // endpoint.
            return FindItemsInternal(spList, spSearchCriteria, cancellationToken);
        }

        /// <summary>
        /// Returns the attachment collection of an item.
        /// </summary>
        /// <param name="spList">An <see cref="ISPList"/> object.</param>
        /// <param name="spItem">An <see cref="ISPItem"/> object.</param>
        /// <returns>An <see cref="ISPAttachmentCollection"/> object.</returns>
        public ISPAttachmentCollection LoadAttachments(ISPList spList, ISPItem spItem, CancellationToken cancellationToken)
        {
            // Reads the attachment list through the Lists SOAP service, passing the list's Guid as
            // the list name and the item id as given.
            return LoadAttachmentsInternal(spList, spItem, cancellationToken);
        }
        /// <summary>
        /// Deletes the specified attachment.
        /// </summary>
        /// <param name="spList">An <see cref="ISPList"/> object.</param>
        /// <param name="spItem">An <see cref="ISPItem"/> object.</param>
        /// <param name="spAttachment">An <see cref="ISPAttachment"/> object.</param>
        /// <returns>true if the attachment has been deleted; otherwise, false.</returns>
        public bool DeleteAttachment(ISPList spList, ISPItem spItem, ISPAttachment spAttachment, CancellationToken cancellationToken)
        {
            // Returns true on success and otherwise throws; the helper has no path that yields
            // false.
            return DeleteAttachmentInternal(spList, spItem, spAttachment, cancellationToken);
        }

        /// <summary>
        /// Gets the recent documents.
        /// </summary>
        /// <param name="webUrl">An URI reference representing the web site url.</param>
        /// <returns>An <see cref="ISPRecentDocumentCollection"/> object containing recent documents.</returns>
        public ISPRecentDocumentCollection GetRecentDocuments(string webUrl, CancellationToken cancellationToken)
        {
            // Fetches recent documents from the Sx service for the given web and attaches cached
            // file-type icons; the result is null when the Sx service returns no search result.
            return GetRecentDocumentsInternal(webUrl, cancellationToken);
        }

        /// <summary>
        /// This method return the preview url for the specified document
        /// </summary>
        /// <param name="spList">An <see cref="ISPList"/> object.</param>
        /// <param name="spItem">An <see cref="ISPItem"/> object.</param>
        /// <returns>A string representing the preview url for the specified document.</returns>
        public string GetDocumentPreviewUrl(ISPList spList, ISPItem spItem, CancellationToken cancellationToken)
        {
            // Delegates to the Sx service with the list's service URL, list id and item id.
            return GetDocumentPreviewUrlInternal(spList, spItem, cancellationToken);
        }

        #endregion

        #region UpdateListItems

        /// <summary>
        /// Updates list items in the specific list
        /// </summary>
        /// <param name="list">An <see cref="ISPList"/> object.</param>
        /// <param name="updates">An <see cref="XmlNode"/> rappresenting the update changes.</param>
        public XmlNode UpdateListItems(ISPList list, XmlNode updates, CancellationToken cancellationToken)
        {
            // Sends the caller-built update batch unchanged and returns the raw response node, so
            // the outcome of each row in the batch has to be read from that XML by the caller.
            return UpdateListItemsInternal(list, updates, cancellationToken);
        }

        #endregion

        #region CheckOut Operations

        /// <summary>
        /// Checks the specified file out of the list and make it available for editing.
        /// </summary>
        /// <param name="spList">An <see cref="ISPList"/> object.</param>
        /// <param name="fileUrl">The URL of the file to be checked out,
        /// including the server name.</param>
        /// <param name="checkOutToLocal">Specifies whether the file is automatically downloaded
        /// after it is checked out. The default value is true.
        /// A value of false checks out the file on the server and
        /// provides no local copy.</param>
        public bool CheckOutFile(ISPList spList, string fileUrl, bool checkOutToLocal, CancellationToken cancellationToken)
        {
            // The file URL is used as given; check-in and undo build their URL from the item's
            // FileRef instead.
            return CheckOutFileInternal(spList, fileUrl, checkOutToLocal, cancellationToken);
        }

        /// <summary>
        /// This sets a document back in the document library
        /// </summary>
        /// <param name="spList">An <see cref="ISPList"/> object.</param>
        /// <param name="spItem">An <see cref="ISPItem"/> object.</param>
        /// <param name="comment">Comment about the item being checked in.</param>
        public bool CheckInFile(ISPList spList, ISPItem spItem, string comment, string checkInType, CancellationToken cancellationToken)
        {
            // The check-in type is passed through as a string to the SOAP call without any
            // conversion or checking here.
            return CheckInFileInternal(spList, spItem, comment, checkInType, cancellationToken);
        }

        /// <summary>
        /// Cancels the checkout for a file in the specified list.
        /// </summary>
        /// <param name="spList">An <see cref="ISPList"/> object.</param>
        /// <param name="spItem">An <see cref="ISPItem"/> object.</param>
        public bool UndoCheckOutFile(ISPList spList, ISPItem spItem, CancellationToken cancellationToken)
        {
            // Uses the Lists SOAP UndoCheckOut with an absolute URL built from the list's parent
            // web URL and the item's FileRef.
            return UndoCheckOutFileInternal(spList, spItem, cancellationToken);
        }

        #endregion

        /// <summary>
        /// Loads the content types of a list.
        /// </summary>
        /// <param name="spList">An <see cref="ISPList"/> object.</param>
        /// <returns>An <see cref="ISPContentTypeCollection"/> object.</returns>
        public ISPContentTypeCollection LoadContentTypes(ISPList spList, CancellationToken cancellationToken)
        {
            // Document content types get their template URL resolved, and content types whose id
            // starts with 0x0120 are dropped when the list forbids folder creation.
            return LoadContentTypesInternal(spList, cancellationToken);
        }

        /// <summary>
        /// Maps to icons.
        /// </summary>
        /// <param name="spList">An <see cref="ISPList"/> object.</param>
        /// <param name="spItems">An <see cref="ISPItemCollection"/> object.</param>
        public void MapToIcons(ISPList spList, ISPView spView, ISPItemCollection spItems, bool useLargeIcon, int timeout,
            CancellationToken cancellationToken)
        {
            // Null or empty collections return before any cache folder is created or remote call
            // is made; below this point spView is dereferenced for its ResourceProvider, so it
            // must not be null when items are present.
            if (spItems != null && spItems.Count > 0)
            {
                MapToIconsInternalUsingSx(spList, spView, spItems, useLargeIcon, timeout, cancellationToken);
            }
        }

        /// <summary>
        /// No catch block wraps this call, so Sx failures reach the caller directly; the only retry
        /// setting involved is the MaxRetryCount of 3 passed in the options.
        /// </summary>
        public bool CheckPermissions(string webUrl, Guid listId, PermissionKind permissionsKind,
            CancellationToken cancellationToken)
        {
            // Every Sx request in this class uses these same settings: the caller's token,
            // Interactive and Preauthenticate set to true, MaxRetryCount 3 and the current user
            // languages.
            SxDataServiceRequestOptions options = new SxDataServiceRequestOptions()
            {
                CancellationToken = cancellationToken,
                Interactive = true,
                MaxRetryCount = 3,
                Preauthenticate = true,
                UserLanguages = this.localizationService.UserLanguages
            };

            return this.sxDataService.CheckListPermissions(webUrl, listId, permissionsKind, options);
        }

        /// <summary>
        /// Passes the field mapping document untouched to the Sx service and returns its boolean
        /// result, again without a retry wrapper of its own.
        /// </summary>
        public bool ExtendToMailLibrary(string webUrl, Guid listId, XmlDocument fieldMappingsXml, CancellationToken cancellationToken)
        {
            SxDataServiceRequestOptions options = new SxDataServiceRequestOptions()
            {
                CancellationToken = cancellationToken,
                Interactive = true,
                MaxRetryCount = 3,
                Preauthenticate = true,
                UserLanguages = this.localizationService.UserLanguages
            };

            return this.sxDataService.ExtendToMailLibrary(webUrl, listId, fieldMappingsXml, options);
        }

        #endregion

        #region Helpers

        #region Load Helpers

        /// <summary>
        /// Loads the list internal.
        /// </summary>
        /// <param name="navigation">An <see cref="ISPNavigationElement"/> object</param>
        /// <param name="fieldProvider">An <see cref="ISPFieldProvider"/> object. Used to initialize list' fields.</param>
        /// <param name="loadDefaultView">true to load the default view of the list; otherwise, false.</param>
        /// <param name="list">An output parameter. The loaded list.</param>
        /// <param name="defaultView">An output parameter. The loaded default view; otherwise, null if <paramref name="loadDefaultView"/> is set to <c>false</c>.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        private void LoadListInternal(ISPNavigationElement navigation, ISPFieldProvider fieldProvider, bool loadDefaultView, bool loadViews, out ISPList list, out ISPView defaultView, out ISPViewCollection views, CancellationToken cancellationToken, int retryCounter = 0)
        {
            // Outputs are assigned up front because every out parameter has to be set before the
            // method returns; those not requested by the flags stay null.
            list = null;
            defaultView = null;
            views = null;

            try
            {
                // Checked before any remote work so a cancelled call never opens a service
                // connection.
                cancellationToken.ThrowIfCancellationRequested();

                SxDataServiceRequestOptions options = new SxDataServiceRequestOptions()
                {
                    CancellationToken = cancellationToken,
                    Interactive = true,
                    MaxRetryCount = 3,
                    Preauthenticate = true,
                    UserLanguages = this.localizationService.UserLanguages
                };

                // navigation.InternalName must hold a Guid string; Guid.Parse throws
                // FormatException otherwise, and that exception goes through the same retry check
                // as a network failure. A null SxList is what switches to the SOAP path below.
                SxList sxList = this.sxDataService.GetList(navigation.WebServiceContract.ServiceUrl, Guid.Parse(navigation.InternalName), loadDefaultView, loadViews, options);
                if (sxList != null)
                {
                    list = new SPList(navigation, fieldProvider, sxList);
                    if (loadDefaultView)
                    {
                        // The default view arrives as schema XML text, so it is parsed here;
                        // external entity resolution is disabled and the first child node is
                        // handed to SPView as the view element.
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.LoadXml(sxList.DefaultView.SchemaXml);
                        defaultView = new SPView(doc.ChildNodes[0], list);
                    }

                    if (loadViews)
                    {
                        views = new SPViewCollection();
                        // Views coming from the Sx service are filtered: hidden ones are skipped
                        // unless they are the loaded default view.
                        foreach (SxView sxView in sxList.Views)
                        {
                            // When the default view was loaded, the same object is put into the
                            // collection, so defaultView and the matching entry are one instance;
                            // names are compared exactly. When loadDefaultView is false the
                            // default view is treated like any other view and dropped if hidden.
                            if (defaultView != null && sxView.Name == sxList.DefaultView.Name)
                            {
                                views.Add(defaultView);
                            }
                            else
                            {
                                if (!sxView.Hidden)
                                {
                                    // Non-default views only get name, title and the two flags
                                    // copied; fields and query are not set by this code.
                                    views.Add(
                                        new SPView()
                                        {
                                            InternalName = sxView.Name,
                                            DisplayName = sxView.Title,
                                            DefaultView = sxView.DefaultView,
                                            Hidden = sxView.Hidden
                                        });
                                }
                            }
                        }
                        // Sorting happens after every view has been added, so the default view
                        // ends up at its sorted position rather than where it appeared in
                        // sxList.Views.
                        views.Sort();
                    }
                }
                else
                {
                    // SOAP fallback taken only when the Sx service returned no list; the proxy is
                    // disposed at the end of the using block.
                    using (Lists lists = this.webServiceLocator.GetService<Lists>(navigation.WebServiceContract, cancellationToken, true, true))
                    {
                        if (loadDefaultView)
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            // A null view name asks for the list together with its default view in
                            // one response: child 0 is read as the list and child 1 as the view.
                            XmlNode response = lists.GetListAndView(navigation.InternalName, null);

                            cancellationToken.ThrowIfCancellationRequested();
                            
                            list = new SPList(navigation, fieldProvider, response.ChildNodes[0]);

                            cancellationToken.ThrowIfCancellationRequested();
                            
                            defaultView = new SPView(response.ChildNodes[1], list);
                        }
                        else
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            // Without a default view only the list definition is requested, and
                            // the whole response node is passed to SPList.
                            XmlNode response = lists.GetList(navigation.InternalName);

                            cancellationToken.ThrowIfCancellationRequested();
                            
                            list = new SPList(navigation, fieldProvider, response);
                        }

                        if (loadViews)
                        {
                            // In this branch the views come from the Views SOAP service through
                            // LoadViewsInternal, which has its own retry counter and does not
                            // apply the hidden-view filter used in the Sx branch.
                            views = LoadViewsInternal(list, cancellationToken);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Counter values 0, 1 and 2 allow another attempt, so one call makes at most four
                // attempts; when the locator declines or the limit is hit, the exception is
                // rethrown to the caller.
                if (retryCounter < 3 && this.webServiceLocator.TryHandleServiceException(navigation.WebServiceContract, exception))
                {
                    // The recursive call assigns all three outputs and already runs the folder
                    // check below.
                    LoadListInternal(navigation, fieldProvider, loadDefaultView, loadViews, out list, out defaultView, out views, cancellationToken, retryCounter + 1);
                    // Returning here keeps the folder check from running a second time on the
                    // outputs produced by the retry.
                    return;
                }
                else
                {
                    throw exception;
                }
            }

            // Runs outside the try, so a failure here is not retried by this method. For a folder
            // navigation element the folder item is looked up by its URL with only the ID field,
            // which confirms that the folder still exists at that path.
            if (list.NavigationModel.Type == SPNavigationElementType.Folder)
            {
                cancellationToken.ThrowIfCancellationRequested();

                SPFieldCollection fields = new SPFieldCollection();
                fields.Add(list.Fields["ID"]);
                
                // LoadItem strips a leading slash and compares FileRef ignoring case; null means
                // no item has that exact path.
                var currentFolder = this.LoadItem(list, list.NavigationModel.Url, fields, cancellationToken);
                if (currentFolder == null)
                {
                    throw new Exception("Target folder is renamed or deleted");
                }
            }
        }

        /// <summary>
        /// Loads the list internal using the web services.
        /// </summary>
        /// <param name="navigation">An <see cref="ISPNavigationElement"/> object</param>
        /// <param name="fieldProvider">An <see cref="ISPFieldProvider"/> object. Used to initialize list' fields.</param>
        /// <param name="loadDefaultView">true to load the default view of the list; otherwise, false.</param>
        /// <param name="list">An output parameter. The loaded list.</param>
        /// <param name="defaultView">An output parameter. The loaded default view; otherwise, null if <paramref name="loadDefaultView"/> is set to <c>false</c>.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        private void LoadListInternal(ISPNavigationElement navigation, ISPFieldProvider fieldProvider, bool loadDefaultView, out ISPList list, out ISPView defaultView, CancellationToken cancellationToken, int retryCounter = 0)
        {
            // SOAP-only variant: never loads views and never consults the Sx service for the list
            // itself, only for field display names.
            list = null;
            defaultView = null;

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                using (Lists lists = this.webServiceLocator.GetService<Lists>(navigation.WebServiceContract, cancellationToken, true, true))
                {
                    if (loadDefaultView)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        // Same layout as in the other overload: child 0 of the response is the
                        // list, child 1 its default view.
                        XmlNode response = lists.GetListAndView(navigation.InternalName, null);
                        
                        cancellationToken.ThrowIfCancellationRequested();

                        list = new SPList(navigation, fieldProvider, response.ChildNodes[0]);
                        SxDataServiceRequestOptions options = new SxDataServiceRequestOptions()
                        {
                            CancellationToken = cancellationToken,
                            Interactive = true,
                            MaxRetryCount = 3,
                            Preauthenticate = true,
                            UserLanguages = this.localizationService.UserLanguages
                        };
                        // Display names from the Sx service replace those parsed from SOAP, but
                        // only in the default-view branch; fields the Sx collection does not
                        // contain keep their SOAP display name.
                        SxFieldCollection sxFields = this.sxDataService.GetListFields(navigation.WebServiceContract.ServiceUrl, list.Id, options);
                        foreach (ISPField field in list.Fields)
                        {
                            // The indexer is looked up by internal name and its result is checked
                            // for null before use.
                            SxField sxField = sxFields[field.InternalName];
                            if (sxField != null)
                            {
                                field.DisplayName = sxField.DisplayName;
                            }
                        }

                        cancellationToken.ThrowIfCancellationRequested();

                        defaultView = new SPView(response.ChildNodes[1], list);
                    }
                    else
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        XmlNode response = lists.GetList(navigation.InternalName);
                        
                        cancellationToken.ThrowIfCancellationRequested();

                        list = new SPList(navigation, fieldProvider, response);
                    }
                }
            }
            catch (Exception exception)
            {
                // Same rule as elsewhere: up to three retries when the locator accepts the
                // exception, otherwise it is rethrown.
                if (retryCounter < 3 && this.webServiceLocator.TryHandleServiceException(navigation.WebServiceContract, exception))
                {
                    LoadListInternal(navigation, fieldProvider, loadDefaultView, out list, out defaultView, cancellationToken, retryCounter + 1);
                }
                else
                {
                    throw exception;
                }
            }

            // Confirms that a folder navigation target still exists by loading it by URL with only
            // the ID field; a null result raises the same renamed-or-deleted exception.
            if (list.NavigationModel.Type == SPNavigationElementType.Folder)
            {
                cancellationToken.ThrowIfCancellationRequested();

                SPFieldCollection fields = new SPFieldCollection();
                fields.Add(list.Fields["ID"]);
                
                var currentFolder = this.LoadItem(list, list.NavigationModel.Url, fields, cancellationToken);
                if (currentFolder == null)
                {
                    throw new Exception("Target folder is renamed or deleted");
                }
            }
        }

        /// <summary>
        /// Loads the views of a list
        /// </summary>
        /// <param name="spList">An <see cref="ISPList"/> object.</param>
        /// <returns>An <see cref="ISPViewCollection"/>objects.</returns>
        private ISPViewCollection LoadViewsInternal(ISPList spList, CancellationToken cancellationToken, int retryCounter = 0)
        {
            ISPViewCollection views = null;

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                // The Views proxy is requested for the list's web service contract and disposed
                // when the block ends.
                using (Views wsViews = this.webServiceLocator.GetService<Views>(spList.NavigationModel.WebServiceContract, cancellationToken, true, true))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Views are requested by the list's internal name; the collection is built
                    // from the raw response node together with the list.
                    XmlNode response = wsViews.GetViewCollection(spList.InternalName);

                    cancellationToken.ThrowIfCancellationRequested();

                    views = new SPViewCollection(response, spList);
                }
            }
            catch (Exception exception)
            {
                if (retryCounter < 3 && this.webServiceLocator.TryHandleServiceException(spList.NavigationModel.WebServiceContract, exception))
                {
                    // The retry's result replaces the null collection; further failures propagate
                    // once the counter reaches 3.
                    views = LoadViewsInternal(spList, cancellationToken, retryCounter + 1);
                }
                else
                {
                    throw exception;
                }
            }

            // Checked once more after the retries so a cancelled request does not hand back a
            // collection.
            cancellationToken.ThrowIfCancellationRequested();
            return views;
        }

        /// <summary>
        /// Loads a view of a list.
        /// </summary>
        /// <param name="spList">An <see cref="ISPList"/> object.</param>
        /// <param name="spView">An <see cref="ISPView"/> object representing the view to load.</param>
        private void LoadViewInternal(ISPList spList, ISPView spView, CancellationToken cancellationToken, int retryCounter = 0)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                using (Views wsViews = this.webServiceLocator.GetService<Views>(spList.NavigationModel.WebServiceContract, cancellationToken, true, true))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Asks for one view by the list's and the view's internal names.
                    XmlNode response = wsViews.GetView(spList.InternalName, spView.InternalName);

                    cancellationToken.ThrowIfCancellationRequested();

                    // Mutates the caller's view object rather than creating a new one, so callers
                    // holding the same instance (such as a views collection entry) see the update.
                    spView.UpdateProperties(response, spList);
                }

                // Checked inside the try, so the resulting OperationCanceledException also passes
                // through the retry decision below.
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (Exception exception)
            {
                if (retryCounter < 3 && this.webServiceLocator.TryHandleServiceException(spList.NavigationModel.WebServiceContract, exception))
                {
                    LoadViewInternal(spList, spView, cancellationToken, retryCounter + 1);
                }
                else
                {
                    throw exception;
                }
            }
        }

        /// <summary>
        /// Loads the items from a list
        /// </summary>
        private ISPItemCollection LoadItemsInternal(ISPList spList, ISPView spView, ISPQuery spQuery, ISPQueryOptions spQueryOptions,
            ISPFieldCollection spFields, string rowLimit, string webId, CancellationToken cancellationToken, int retryCounter = 0)
        {
            // Stays null only if every attempt throws, in which case the exception propagates and
            // nothing is returned.
            ISPItemCollection spItems = null;

            try
            {
                // One XmlDocument owns every node created below, since the query, view fields and
                // options nodes are passed together to GetListItems.
                XmlDocument xmlDocument = new XmlDocument();
                string listName = string.Empty;
                string viewName = string.Empty;
                XmlNode queryNode = null;
                XmlNode viewFieldsNode = null;
                XmlNode queryOptionsNode = null;

                if (spQuery != null)
                {
                    ISPQueryGroupByFieldCollection gbFields = spQuery.GroupByFields;
                }
                else
                    if (spView != null && spView.Query != null)
                    {
                        ISPQueryGroupByFieldCollection gbFields = spView.Query.GroupByFields;
                    }

                listName = spList.InternalName;
                if (spView != null)
                {
                    viewName = spView.InternalName;
                }

                // An explicit query takes precedence over the view's query; with neither,
                // queryNode stays null and no filter is sent.
                if (spQuery != null)
                {
                    queryNode = spQuery.ToXml(xmlDocument);
                }
                else
                    if (spView != null && spView.Query != null)
                    {
                        queryNode = spView.Query.ToXml(xmlDocument);
                    }

                // The default options scope the request to the list's navigation URL as folder, so
                // a folder navigation element lists that folder's contents rather than the list
                // root.
                if (spQueryOptions == null)
                {
                    spQueryOptions = new SPQueryOptions();
                    spQueryOptions.Folder = spList.NavigationModel.Url;
                }

                if (spQueryOptions != null)
                {
                    // Detection is a plain substring test on the serialized query: any query
                    // containing a DateRangesOverlap element turns on ExpandRecurrence. When the
                    // caller passed options, this flag is set on the caller's own object.
                    if (queryNode != null
                        && queryNode.OuterXml.Contains("<DateRangesOverlap>"))
                    {
                        spQueryOptions.ExpandRecurrence = true;
                    }

                    queryOptionsNode = spQueryOptions.ToXml(xmlDocument);
                }

                // currentFields is the same collection object the caller passed, or the view's or
                // list's own collection, so the system fields added below are added to that
                // object.
                ISPFieldCollection currentFields = spFields;

                if (spFields == null)
                {
                    if (spView != null)
                    {
                        currentFields = spView.Fields;
                    }
                    else
                    {
                        currentFields = spList.Fields;
                    }
                }

                if (spList.Fields != null)
                {
                    // These system fields are requested whenever the list defines them, whatever
                    // the caller asked for; code in this class later reads values such as the
                    // item's FileRef and Id from the results.
                    List<string> fieldsList = new List<string>
                    {
                        "ID",
                        "FSObjType",
                        "CheckoutUser",
                        "FileRef",
                        "FileLeafRef",
                        "FileSizeDisplay",
                        "LinkTitle",
                        "LinkFilename",
                        "LinkFilenameNoMenu",
                        "Title",
                        "LinkTitleNoMenu",
                        "NameOrTitle",
                        "Name",
                        "Modified"
                    };

                    // Example: requested fields Title and Modified on a list that has ID and
                    // FileRef; ID and FileRef are appended, Title and Modified are skipped as
                    // already present, and names the list lacks are skipped.
                    foreach (string fieldName in fieldsList)
                    {
                        if (!currentFields.Contains(fieldName)
                            && spList.Fields.Contains(fieldName))
                        {
                            currentFields.Add(spList.Fields[fieldName]);
                        }
                    }

                    // The finished node has the shape ViewFields Properties="TRUE" containing one
                    // FieldRef Name per field and a final FieldRef Name="MetaInfo" Property="ID";
                    // when spList.Fields is null, no node is built and null is sent.
                    viewFieldsNode = xmlDocument.CreateElement("ViewFields");

                    foreach (ISPField field in currentFields)
                    {
                        XmlNode fieldRefNode = xmlDocument.CreateElement("FieldRef");
                        viewFieldsNode.AppendChild(fieldRefNode);

                        XmlAttribute fieldNameAttribute = xmlDocument.CreateAttribute("Name");
                        fieldNameAttribute.Value = field.InternalName;
                        fieldRefNode.Attributes.Append(fieldNameAttribute);

                    }

                    XmlAttribute listPropertiesAttribute = xmlDocument.CreateAttribute("Properties");
                    listPropertiesAttribute.Value = "TRUE";
                    viewFieldsNode.Attributes.Append(listPropertiesAttribute);

                    // The MetaInfo reference is appended after all regular fields and carries a
                    // Property attribute instead of a plain name reference.
                    XmlNode fieldRefIdNode = xmlDocument.CreateElement("FieldRef");
                    viewFieldsNode.AppendChild(fieldRefIdNode);

                    XmlAttribute fieldRefIdNameAttribute = xmlDocument.CreateAttribute("Name");
                    fieldRefIdNameAttribute.Value = "MetaInfo";
                    fieldRefIdNode.Attributes.Append(fieldRefIdNameAttribute);

                    XmlAttribute fieldRefIdPropertyAttribute = xmlDocument.CreateAttribute("Property");
                    fieldRefIdPropertyAttribute.Value = "ID";
                    fieldRefIdNode.Attributes.Append(fieldRefIdPropertyAttribute);

                }

                // A blank row limit falls back to the view's limit, for example a RowLimit of 30
                // becomes "30"; without a view a blank value is passed on as it is.
                if (string.IsNullOrWhiteSpace(rowLimit)
                    && spView != null)
                {
                    rowLimit = spView.RowLimit.ToString();
                }

                cancellationToken.ThrowIfCancellationRequested();

                using (Lists listsService = this.webServiceLocator.GetService<Lists>(spList.NavigationModel.WebServiceContract, cancellationToken, true, true))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // An empty view name is sent when no view was given, and webId may be null.
                    XmlNode response = listsService.GetListItems(listName, viewName, queryNode, viewFieldsNode, rowLimit, queryOptionsNode, webId);
                    
                    cancellationToken.ThrowIfCancellationRequested();

                    // Items are built with currentFields, which now include the appended system
                    // fields.
                    spItems = new SPItemCollection(spList, spView, currentFields, response);

                    // With recurrence expansion the next-page position is cleared, so callers see
                    // no further page for such queries.
                    if (spQueryOptions != null && spQueryOptions.ExpandRecurrence)
                    {
                        spItems.ListItemCollectionPositionNext = null;
                    }
                }
            }
            catch (Exception exception)
            {
                if (retryCounter < 3 && this.webServiceLocator.TryHandleServiceException(spList.NavigationModel.WebServiceContract, exception))
                {
                    // The retry receives the options that may have been created above and the same
                    // field collection, which already holds the appended system fields.
                    spItems = LoadItemsInternal(spList, spView, spQuery, spQueryOptions, spFields, rowLimit, webId, cancellationToken, retryCounter + 1);
                }
                else
                {
                    throw exception;
                }
            }

            // Checked after the retries so a cancelled call returns no items.
            cancellationToken.ThrowIfCancellationRequested();
            return spItems;
        }

        /// <summary>
        /// Loads the list item identified by its file url.
        /// </summary>
        /// <param name="list">An <see cref="ISPList"/> object.</param>
        /// <param name="fileRef">A string representinf the item file url.</param>
        /// <param name="fieldsToLoad">An <see cref="ISPFieldCollection"/> object representing the fields to load.</param>
        /// <returns>An <see cref="ISPItem"/> object.</returns>
        private ISPItem LoadItemInternal(ISPList list, string fileRef, ISPFieldCollection fieldsToLoad, CancellationToken cancellationToken, int retryCounter = 0)
        {
            ISPItem item = null;
            try
            {
                XmlDocument xmlDocument = new XmlDocument();

                // Example: "/sites/a/Docs/x.docx" becomes "sites/a/Docs/x.docx", the form used
                // both in the query and in the comparison below.
                string itemFileRef = fileRef;
                if (itemFileRef.StartsWith("/"))
                {
                    itemFileRef = itemFileRef.Remove(0, 1);
                }

                //Build the query
                SPQuery query = new SPQuery();
                // A single equality condition on the FileRef field with value type Url.
                query.WhereFields.Add(
                    new SPQueryWhereField("Or",
                        list.Fields["FileRef"],
                        "Url",
                        "Eq",
                        itemFileRef,
                        string.Empty));

                SPQueryOptions queryOptions = new SPQueryOptions();
                // The root folder is trimmed the same way as the file reference, and the scope
                // below makes the query reach items at any depth below it.
                queryOptions.Folder = this.CreateRootFolderUrl(list);
                // Mandatory columns are not requested here, unlike the lookups by id.
                queryOptions.IncludeMandatoryColumns = false;
                queryOptions.ViewAttributes.Add("Scope", "RecursiveAll");

                // The following load passes int.MaxValue as row limit (the string 2147483647) and
                // goes through the public LoadItems, whose own retry counter nests inside this
                // method's counter.
                cancellationToken.ThrowIfCancellationRequested();

                //Load the item
                ISPItemCollection items = LoadItems(list, null, query, queryOptions, fieldsToLoad, int.MaxValue.ToString(), null, cancellationToken);
                //verify the item return.. This to skip the folder different but with the same name.
                if (items.Count > 0
                    && items[0].FileRef != null
                    && items[0].FileRef.ToString().Equals(itemFileRef, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Only the first returned row is examined: it is accepted when its FileRef
                    // equals the trimmed path ignoring case; an empty result or a null FileRef
                    // leaves item null.
                    item = items[0];
                }
            }
            catch (Exception exception)
            {
                // Nested retries are possible because the inner LoadItems call already retried
                // before its exception reached this catch.
                if (retryCounter < 3 && this.webServiceLocator.TryHandleServiceException(list.NavigationModel.WebServiceContract, exception))
                {
                    item = LoadItemInternal(list, fileRef, fieldsToLoad, cancellationToken, retryCounter + 1);
                }
                else
                {
                    throw exception;
                }
            }

            cancellationToken.ThrowIfCancellationRequested();
            return item;
        }

        /// <summary>
        /// Loads the list item identified by its id.
        /// </summary>
        /// <param name="list">An <see cref="ISPList"/> object.</param>
        /// <param name="itemId">A string representing the item id.</param>
        /// <param name="fieldsToLoad">An <see cref="ISPFieldCollection"/> object representing the fields to load.</param>
        /// <returns>An <see cref="ISPItem"/> object.</returns>
        private ISPItem LoadItemByIdInternal(ISPList list, string itemId, ISPFieldCollection fieldsToLoad, CancellationToken cancellationToken, int retryCounter = 0)
        {
            ISPItem item = null;

            try
            {
                XmlDocument xmlDocument = new XmlDocument();

                //Build the query
                SPQuery query = new SPQuery();
                // A single equality condition on the ID field with value type Text and the id
                // string as given.
                query.WhereFields.Add(
                    new SPQueryWhereField("Or",
                        list.Fields["ID"],
                        "Text",
                        "Eq",
                        itemId,
                        string.Empty));

                SPQueryOptions queryOptions = new SPQueryOptions();
                queryOptions.Folder = this.CreateRootFolderUrl(list);
                // Mandatory columns are included here, unlike the lookup by file reference.
                queryOptions.IncludeMandatoryColumns = true;
                queryOptions.ViewAttributes.Add("Scope", "RecursiveAll");

                cancellationToken.ThrowIfCancellationRequested();

                //Load the item
                ISPItemCollection items = null;

                try
                {
                    // A row limit of "1" is enough because ids are matched exactly below.
                    items = LoadItems(list, null, query, queryOptions, fieldsToLoad, "1", null, cancellationToken);
                }
                catch (System.Web.Services.Protocols.SoapException exception)
                {
                    // The SOAP fault detail is logged at debug level and the lookup continues by a
                    // second route instead of failing.
                    Logger.Current.Log(exception.Detail.ToString(), Category.Debug, Priority.Low);
                    
                    // A second query asks only for the ID field; LoadItemsInternal still appends
                    // the system fields, which gives the FileRef needed for the next step.
                    SPFieldCollection ids = new SPFieldCollection();
                    ids.Add(list.Fields["ID"]);
                    ISPItemCollection idItems = LoadItems(list, null, query, queryOptions, ids, "1", null, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();

                    ISPItem idItem = idItems.Count > 0 ? idItems[0] : null;
                    // Ids are compared as strings, so "7" and "07" do not match.
                    if (idItem != null && idItem.Id == itemId)
                    {
                        // Loads the item again through its FileRef with the originally requested
                        // fields; this may still return null.
                        item = LoadItem(list, idItem.FileRef, fieldsToLoad, cancellationToken);
                    }
                }

                // Reached both on the normal path and after the fault path; the first row is
                // accepted only if its id equals itemId exactly.
                if(item == null && items !=null && items.Count > 0)
                {
                    ISPItem lookupItem = items[0];
                    if (lookupItem.Id == itemId)
                    {
                        item = lookupItem;
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception other than the handled SoapException, including one thrown on the
                // fault path, comes here.
                if (retryCounter < 3 && this.webServiceLocator.TryHandleServiceException(list.NavigationModel.WebServiceContract, exception))
                {
                    item = LoadItemByIdInternal(list, itemId, fieldsToLoad, cancellationToken, retryCounter + 1);
                }
                else
                {
                    throw exception;
                }
            }

            cancellationToken.ThrowIfCancellationRequested();
            return item;
        }

        /// <summary>
        /// Loads a field value of the list item identified by its id.
        /// </summary>
        /// <param name="list">An <see cref="ISPList"/> object.</param>
        /// <param name="itemId">A string representing the item id.</param>
        /// <param name="fieldName">The internal name of the field to load.</param>
        /// <returns>The field value as a string.</returns>
        public string LoadItemValue(ISPList list, string itemId, string fieldName, CancellationToken cancellationToken)
        {
            // Public entry that returns a single field value as a string, or null when the item or
            // a string value is not found.
            return LoadItemValueInternal(list, itemId, fieldName, cancellationToken);
        }

        /// <summary>
        /// Loads a field value of the list item identified by its id.
        /// </summary>
        /// <param name="list">An <see cref="ISPList"/> object.</param>
        /// <param name="itemId">A string representing the item id.</param>
        /// <param name="fieldName">The internal name of the field to load.</param>
        /// <returns>The field value as a string.</returns>
        private string LoadItemValueInternal(ISPList list, string itemId, string fieldName, CancellationToken cancellationToken, int retryCounter = 0)
        {
            string value = null;

            try
            {
                XmlDocument xmlDocument = new XmlDocument();

                //Build the query
                SPQuery query = new SPQuery();
                query.WhereFields.Add(
                    new SPQueryWhereField("Or",
                        list.Fields["ID"],
                        "Text",
                        "Eq",
                        itemId,
                        string.Empty));

                SPQueryOptions queryOptions = new SPQueryOptions();
                queryOptions.Folder = this.CreateRootFolderUrl(list);
                queryOptions.IncludeMandatoryColumns = true;
                queryOptions.ViewAttributes.Add("Scope", "RecursiveAll");

                cancellationToken.ThrowIfCancellationRequested();

                //Load the item
                SPFieldCollection fields = new SPFieldCollection();
                // Only ID and the requested field are asked for; during the first load
                // LoadItemsInternal adds the system fields to this same collection, so the second
                // load below requests them too.
                fields.Add(list.Fields["ID"]);
                fields.Add(list.Fields[fieldName]);
                // First round trip: find the row by id to learn its FileRef.
                ISPItemCollection items = LoadItems(list, null, query, queryOptions, fields, "1", null, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                ISPItem idItem = items.Count > 0 ? items[0] : null;
                // The id must match exactly before the second round trip is made.
                if (idItem != null && idItem.Id == itemId)
                {
                    // Second round trip loads the same item by file reference with the same field
                    // collection.
                    ISPItem item = LoadItem(list, idItem.FileRef, fields, cancellationToken);
                    if (item != null && item.Id == itemId)
                    {
                        // The "as string" cast yields null when the value is missing or not a
                        // string.
                        value = item[fieldName] as string;
                    }
                }
            }
            catch (Exception exception)
            {
                // Retries repeat both round trips from the start.
                if (retryCounter < 3 && this.webServiceLocator.TryHandleServiceException(list.NavigationModel.WebServiceContract, exception))
                {
                    value = LoadItemValueInternal(list, itemId, fieldName, cancellationToken, retryCounter + 1);
                }
                else
                {
                    throw exception;
                }
            }

            cancellationToken.ThrowIfCancellationRequested();
            return value;
        }

        #endregion

        #region UpdateItem Helpers

        /// <summary>
        /// Updates list items in the specific list
        /// </summary>
        /// <param name="spList">An <see cref="ISPList"/> object.</param>
        /// <param name="updates">An <see cref="XmlNode"/> rappresenting the update changes.</param>
        private XmlNode UpdateListItemsInternal(ISPList spList, XmlNode updates, CancellationToken cancellationToken, int retryCounter = 0)
        {
            try
            {
                using (Lists listsService = this.webServiceLocator.GetService<Lists>(spList.NavigationModel.WebServiceContract,cancellationToken, true, true))
                {
                    // The batch is sent as a single call under the list's internal name and the
                    // server response is returned unparsed.
                    return listsService.UpdateListItems(spList.InternalName, updates);
                }
            }
            catch (Exception exception)
            {
                if (retryCounter < 3 && this.webServiceLocator.TryHandleServiceException(spList.NavigationModel.WebServiceContract, exception))
                {
                    // A retry sends the whole batch again, so every row in it is submitted a
                    // second time.
                    return UpdateListItemsInternal(spList, updates, cancellationToken, retryCounter + 1);
                }
                else
                {
                    throw exception;
                }
            }
        }

        #endregion

        #region CheckOut Helpers

        /// <summary>
        /// Checks the specified file out of the list and make it available for editing.
        /// </summary>
        /// <param name="spList">An <see cref="ISPList"/> object.</param>
        /// <param name="fileUrl">The URL of the file to be checked out,
        /// including the server name.</param>
        /// <param name="checkOutToLocal">Specifies whether the file is automatically downloaded
        /// after it is checked out. The default value is true.
        /// A value of false checks out the file on the server and
        /// provides no local copy.</param>
        private bool CheckOutFileInternal(ISPList spList, string fileUrl, bool checkOutToLocal, CancellationToken cancellationToken, int retryCount = 0)
        {
            try
            {
                using (Lists listsService = this.webServiceLocator.GetService<Lists>(spList.NavigationModel.WebServiceContract, cancellationToken, true, true))
                {
                    // The flag is sent as upper-case text: true.ToString() gives "True", which
                    // becomes "TRUE"; the third argument is always an empty string.
                    return listsService.CheckOutFile(fileUrl, checkOutToLocal.ToString().ToUpper(), string.Empty);
                }
            }
            catch (Exception exception)
            {
                if (retryCount < 3 && this.webServiceLocator.TryHandleServiceException(spList.NavigationModel.WebServiceContract, exception))
                {
                    return CheckOutFileInternal(spList, fileUrl, checkOutToLocal, cancellationToken, retryCount + 1);
                }
                else
                {
                    throw exception;
                }
            }
        }

        /// <summary>
        /// This sets a document back in the document library
        /// </summary>
        /// <param name="spList">An <see cref="ISPList"/> object.</param>
        /// <param name="spItem">An <see cref="ISPItem"/> object.</param>
        /// <param name="comment">Comment about the item being checked in.</param>
        private bool CheckInFileInternal(ISPList spList, ISPItem spItem, string comment, string checkInType, CancellationToken cancellationToken, int retryCount = 0)
        {
            try
            {
                using (Lists listsService = this.webServiceLocator.GetService<Lists>(spList.NavigationModel.WebServiceContract,cancellationToken, true, true))
                {
                    string url = new Uri(new Uri(spList.ParentWebUrl), "/" + spItem.FileRef).ToString();
                    // Comment and check-in type are passed unchanged; the boolean result of the
                    // SOAP call is returned as is.
                    return listsService.CheckInFile(url, comment, checkInType);
                }
            }
            catch (Exception exception)
            {
                if (retryCount < 3 && this.webServiceLocator.TryHandleServiceException(spList.NavigationModel.WebServiceContract, exception))
                {
                    return CheckInFileInternal(spList, spItem, comment, checkInType, cancellationToken, retryCount + 1);
                }
                else
                {
                    throw exception;
                }
            }
        }

        /// <summary>
        /// Cancels the checkout for a file in the specified list.
        /// </summary>
        /// <param name="spList">An <see cref="ISPList"/> object.</param>
        /// <param name="spItem">An <see cref="ISPItem"/> object.</param>
        private bool UndoCheckOutFileInternal(ISPList spList, ISPItem spItem, CancellationToken cancellationToken, int retryCount = 0)
        {
            try
            {
                using (Lists listsService = this.webServiceLocator.GetService<Lists>(spList.NavigationModel.WebServiceContract, cancellationToken, true, true))
                {
                    // Same absolute URL construction as for check-in.
                    string url = new Uri(new Uri(spList.ParentWebUrl), "/" + spItem.FileRef).ToString();
                    return listsService.UndoCheckOut(url);
                }
            }
            catch (Exception exception)
            {
                if (retryCount < 3 && this.webServiceLocator.TryHandleServiceException(spList.NavigationModel.WebServiceContract, exception))
                {
                    return UndoCheckOutFileInternal(spList, spItem, cancellationToken, retryCount + 1);
                }
                else
                {
                    throw exception;
                }
            }
        }

        #endregion

        #region Search Helpers

        /// <summary>
        /// Finds the items in the specified list using the specified search criteria.
        /// </summary>
        /// <param name="spList">An <see cref="ISPList"/> object.</param>
        /// <param name="spSearchCriteria">An <see cref="ISPSearchCriteria"/> object.</param>
        /// <returns>An <see cref="ISPSearchResultCollection"/> objects containing the search results.</returns>
        private ISPSearchResultCollection FindItemsInternal(ISPList spList, ISPSearchCriteria spSearchCriteria, CancellationToken cancellationToken, int retryCounter = 0)
        {
            ISPSearchResultCollection searchResults = null;

            try
            {
                //Version 15.0.0.0 is SP 2013
                Version serverVersion = spList.ServerSettings.ServerVersion;
                // Only the major version decides the branch, for example 14 selects SOAP and 15 or
                // 16 selects REST.
                if (serverVersion.Major < 15)
                {
                    searchResults = this.FindItemsUsingSOAPServiceAndKQL(spList, spSearchCriteria, cancellationToken);
                }
                else
                {
                    searchResults = this.FindItemsUsingRESTService(spList, spSearchCriteria, cancellationToken);
                }
            }
            catch (Exception exception)
            {
                // Retries apply to both branches; the SOAP branch may already have issued two
                // queries within one attempt.
                if (retryCounter < 3 && this.webServiceLocator.TryHandleServiceException(spList.NavigationModel.WebServiceContract, exception))
                {
                    searchResults = FindItemsInternal(spList, spSearchCriteria, cancellationToken, retryCounter + 1);
                }
                else
                {
                    throw exception;
                }
            }

            return searchResults;
        }

        /// <summary>
        /// Finds the items in the specified list using the specified search criteria.
        /// </summary>
        /// <param name="spList">An <see cref="ISPList"/> object.</param>
        /// <param name="spSearchCriteria">An <see cref="ISPSearchCriteria"/> object.</param>
        /// <param name="encodeFolderUrl">true to encode the folder url; otherwise, false.</param>
        /// <returns>An <see cref="ISPSearchResultCollection"/> objects containing the search results.</returns>
        public ISPSearchResultCollection FindItemsUsingSOAPServiceAndKQL(ISPList spList, ISPSearchCriteria spSearchCriteria, CancellationToken cancellationToken, bool encodeFolderUrl = false)
        {
            ISPSearchResultCollection searchResults = null;
            // A trailing slash is appended so the site restriction covers the list's contents
            // rather than matching the URL as a prefix of other paths.
            string folderUrl = spList.AbsoluteUrl;
            if (!folderUrl.EndsWith("/"))
            {
                folderUrl += "/";
            }
            // On the second pass the path is percent-encoded, for example a space becomes %20.
            if (encodeFolderUrl)
            {
                folderUrl = System.Web.HttpUtility.UrlPathEncode(folderUrl);
            }
            // Placeholders: {0} is the folder URL for the site restriction, {1} the keyword and
            // {2} the result count; stemming and duplicate trimming are turned off.
            string QUERY_TEMPLATE =
                "<QueryPacket xmlns='urn:Microsoft.Search.Query'><Query><SupportedFormats><Format>urn:Microsoft.Search.Response.Document:Document</Format></SupportedFormats><Context><QueryText type='STRING'>site:\"{0}\" AND {1}</QueryText></Context><Range><Count>{2}</Count></Range><EnableStemming>false</EnableStemming><TrimDuplicates>false</TrimDuplicates><IgnoreAllNoiseQuery>true</IgnoreAllNoiseQuery></Query></QueryPacket>";

            // The keyword is XML-escaped with SecurityElement.Escape, so "a & b" is inserted as "a
            // &amp; b".
            string query = string.Format(QUERY_TEMPLATE,
                folderUrl,
                System.Security.SecurityElement.Escape(spSearchCriteria.Keyword),
                spSearchCriteria.ItemLimit);

            using (QueryService wsQuery = this.webServiceLocator.GetService<QueryService>(spList.NavigationModel.WebServiceContract, cancellationToken, true, true))
            {
                string result = wsQuery.Query(query);

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                // The response string is parsed with external entity resolution disabled, and the
                // ResponsePacket element is handed to the result collection.
                doc.LoadXml(result);

                XmlElement root = doc["ResponsePacket"];

                searchResults = new SPSearchResultCollection(root);
            }

            //If the items are not found, and the web url was not encoded, try to encode the url and use it to recall the search operation.
            if (!encodeFolderUrl)
            {
                // A search with no hits on the plain URL is repeated once with the encoded URL;
                // the flag stops the recursion after that second call, whose result is returned
                // even if it is empty.
                if (searchResults == null
                    || searchResults.Count == 0)
                {
                    searchResults = this.FindItemsUsingSOAPServiceAndKQL(spList, spSearchCriteria, cancellationToken, true);
                }
            }

            return searchResults;
        }

        /// <summary>
        /// Finds the items in the specified list using the specified search criteria.
        /// </summary>
        /// <param name="spList">An <see cref="ISPList"/> object.</param>
        /// <param name="spSearchCriteria">An <see cref="ISPSearchCriteria"/> object.</param>
        /// <returns>An <see cref="ISPSearchResultCollection"/> objects containing the search results.</returns>
        public ISPSearchResultCollection FindItemsUsingRESTService(ISPList spList, ISPSearchCriteria spSearchCriteria, CancellationToken cancellationToken)
        {
            ISPSearchResultCollection searchResults = null;

            // This method has no retry of its own; FindItemsInternal provides it, and the web
            // client is disposed when the block ends.
            using (WebServiceClient webClient = this.webServiceLocator.GetServiceClient(spList.NavigationModel.WebServiceContract, cancellationToken, true, true))
            {
                try
                {
                    // _api/search/query?querytext=
                    string url = String.Format("{0}/_api/search/query", spList.NavigationModel.WebServiceContract.ServiceUrl);

                    // Single quotes are doubled before escaping because the keyword sits inside a
                    // quoted literal, so O'Neil is sent as O''Neil before percent-encoding; a null
                    // keyword becomes an empty query text.
                    url += "?querytext='" + Uri.EscapeDataString((spSearchCriteria.Keyword ?? string.Empty).Replace("'", "''")) + "'";

                    // Restricts hits to paths below the list's absolute URL without that
                    // restriction being part of the user's query text.
                    url += "&HiddenConstraints='Path:\"" + spList.AbsoluteUrl + "/*\"'";

                    // Location is requested but no case below reads it.
                    url += "&selectproperties='Title,Description,Path,Rank,Write,Size,WorkId,IsDocument,Location'";

                    // The item limit is quoted like the other parameters.
                    url += "&rowlimit='" + spSearchCriteria.ItemLimit + "'";

                    url += "&trimduplicates=false";

                    // The raw bytes are decoded as UTF-8 and then parsed as XML with entity
                    // resolution disabled.
                    var buffer = webClient.DownloadData(new Uri(url));
                    var response = System.Text.Encoding.UTF8.GetString(buffer);

                    searchResults = new SPSearchResultCollection();
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.XmlResolver = null;
                    xmlDocument.LoadXml(response);

                    // Each level is looked up by its prefixed name and checked for null, so a
                    // response whose root is not d:query, or that lacks any level down to d:Rows,
                    // yields an empty collection.
                    XmlNode queryResultNode = xmlDocument["d:query"];
                    if (queryResultNode != null)
                    {
                        XmlNode primaryQueryResultNode = queryResultNode["d:PrimaryQueryResult"];
                        if (primaryQueryResultNode != null)
                        {
                            XmlNode relevantResultsNode = primaryQueryResultNode["d:RelevantResults"];
                            if (relevantResultsNode != null)
                            {
                                XmlNode tableNode = relevantResultsNode["d:Table"];
                                if (tableNode != null)
                                {
                                    XmlNode rowsNode = tableNode["d:Rows"];
                                    if (rowsNode != null)
                                    {
                                        foreach (XmlNode rowNode in rowsNode)
                                        {
                                            XmlNode cellsNode = rowNode["d:Cells"];
                                            if (cellsNode != null)
                                            {
                                                // One result object per row; a row without a Cells
                                                // element adds nothing.
                                                SPSearchResult spSearchResult = new SPSearchResult();
                                                foreach (XmlNode cellNode in cellsNode)
                                                {
                                                    XmlNode keyNode = cellNode["d:Key"];
                                                    string valule = cellNode["d:Value"].InnerText;
                                                    if (keyNode != null)
                                                    {

                                                        // Keys are matched case-insensitively by
                                                        // upper-casing, for example "Title" matches TITLE;
                                                        // keys without a case are ignored.
                                                        switch (keyNode.InnerText.ToUpper())
                                                        {
                                                            case "TITLE":
                                                                spSearchResult.Title = valule;
                                                                break;
                                                            case "DESCRIPTION":
                                                                spSearchResult.Description = valule;
                                                                break;
                                                            case "PATH":
                                                                spSearchResult.Path = valule;
                                                                break;
                                                            case "RANK":
                                                                // Rank keeps its default when the text is not an
                                                                // integer.
                                                                int numberValue = -1;
                                                                if (int.TryParse(valule, out numberValue))
                                                                {
                                                                    spSearchResult.Rank = numberValue;
                                                                }
                                                                break;
                                                            case "WRITE":
                                                                DateTime dateValue;
                                                                // DateTime.TryParse uses the current culture, and
                                                                // Write keeps its default when parsing fails.
                                                                if (DateTime.TryParse(valule, out dateValue))
                                                                {
                                                                    spSearchResult.Write = dateValue;
                                                                }
                                                                break;
                                                            case "SIZE":
                                                                int size;
                                                                // Size is an int, so a size above int.MaxValue fails
                                                                // to parse and the default is kept.
                                                                if (int.TryParse(valule, out size))
                                                                {
                                                                    spSearchResult.Size = size;
                                                                }
                                                                break;
                                                            case "WORKID":
                                                                spSearchResult.WorkId = valule;
                                                                break;
                                                            case "ISDOCUMENT":
                                                                // IsDocument is true only when the value equals
                                                                // "True" ignoring case; anything else, including an
                                                                // empty value, gives false.
                                                                spSearchResult.IsDocument = bool.TrueString.Equals(valule, StringComparison.InvariantCultureIgnoreCase);
                                                                break;
                                                        }
                                                    }
                                                }
                                                searchResults.Add(spSearchResult);
                                            }
                                        }
                                    }
                                }
                            }

                        }

                    }

                    // Status is set to Success only when at least one row was read; otherwise it
                    // keeps the collection's default.
                    if (searchResults.Count > 0)
                    {
                        searchResults.Status = SPSearchStatus.Success;
                    }
                }
                catch (Exception exception)
                {
                    throw exception;
                }
            }

            return searchResults;
        }

        #endregion

        #region Attachments Helpers

        /// <summary>
        /// Returns the attachment collection of an item.
        /// </summary>
        /// <param name="spList">An <see cref="ISPList"/> object.</param>
        /// <param name="spItem">An <see cref="ISPItem"/> object.</param>
        /// <returns>An <see cref="ISPAttachmentCollection"/> object.</returns>
        private ISPAttachmentCollection LoadAttachmentsInternal(ISPList spList, ISPItem spItem, CancellationToken cancellationToken, int retryCounter = 0)
        {
            ISPAttachmentCollection spAttachments = null;
            try
            {
                using (Lists listsService = this.webServiceLocator.GetService<Lists>(spList.NavigationModel.WebServiceContract, cancellationToken, true, true))
                {
                    // The list's Guid is passed as the list name and the item id as given.
                    XmlNode response = listsService.GetAttachmentCollection(spList.Id.ToString(), spItem.Id);
                    spAttachments = new SPAttachmentCollection(response);
                }
            }
            catch (Exception exception)
            {
                if (retryCounter < 3 && this.webServiceLocator.TryHandleServiceException(spList.NavigationModel.WebServiceContract, exception))
                {
                    spAttachments = LoadAttachmentsInternal(spList, spItem, cancellationToken, retryCounter + 1);
                }
                else
                {
                    throw exception;
                }
            }

            return spAttachments;
        }

        /// <summary>
        /// Deletes the specified attachment.
        /// </summary>
        /// <param name="spList">An <see cref="ISPList"/> object.</param>
        /// <param name="spItem">An <see cref="ISPItem"/> object.</param>
        /// <param name="spAttachment">An <see cref="ISPAttachment"/> object.</param>
        /// <returns>true if the attachment has been deleted; otherwise, false.</returns>
        private bool DeleteAttachmentInternal(ISPList spList, ISPItem spItem, ISPAttachment spAttachment, CancellationToken cancellationToken, int retryCounter = 0)
        {
            bool deleted = false;

            try
            {
                using (Lists listsService = this.webServiceLocator.GetService<Lists>(spList.NavigationModel.WebServiceContract, cancellationToken, true, true))
                {
                    listsService.DeleteAttachment(spList.Id.ToString(), spItem.Id, spAttachment.Url);
                    // Reached only when the SOAP call returned without throwing.
                    deleted = true;
                }
            }
            catch (Exception exception)
            {
                if (retryCounter < 3 && this.webServiceLocator.TryHandleServiceException(spList.NavigationModel.WebServiceContract, exception))
                {
                    deleted = DeleteAttachmentInternal(spList, spItem, spAttachment, cancellationToken, retryCounter + 1);
                }
                else
                {
                    throw exception;
                }
            }

            // Never false: success sets true, and every failure either returns a retry's true or
            // throws.
            return deleted;
        }

        #endregion

        #region RecentDocuments Operations

        /// <summary>
        /// Gets the recent documents.
        /// </summary>
        /// <param name="webUrl">An URI reference representing the web site url.</param>
        /// <returns>An <see cref="ISPRecentDocumentCollection"/> object containing recent documents.</returns>
        private ISPRecentDocumentCollection GetRecentDocumentsInternal(string webUrl, CancellationToken cancellationToken, int retryCounter = 0)
        {
            ISPRecentDocumentCollection recentDocs = null;

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                SxDataServiceRequestOptions options = new SxDataServiceRequestOptions()
                {
                    CancellationToken = cancellationToken,
                    Interactive = true,
                    MaxRetryCount = 3,
                    Preauthenticate = true,
                    UserLanguages = this.localizationService.UserLanguages
                };

                // Recent documents come only from the Sx service; no SOAP fallback exists here.
                SxSearchResult sxSearchResult = this.sxDataService.FindRecentDocuments(webUrl, options);
                if (sxSearchResult != null)
                {
                    recentDocs = new SPRecentDocumentCollection();
                    // Each result item's property bag becomes one recent document.
                    foreach (SxSearchResultItem sxItem in sxSearchResult)
                    {
                        recentDocs.Add(new SPRecentDocument(sxItem.Properties));
                    }
                }
                
                if (recentDocs != null)
                {
                    // Icon mapping runs inside the try, so an exception from it also goes through
                    // the retry decision, which repeats the whole search.
                    MapToIconsInternalUsingSx(recentDocs, webUrl, cancellationToken);
                }
            }
            catch (Exception exception)
            {
                // The retry check uses a contract created from webUrl, since no list is involved.
                if (retryCounter < 3 && this.webServiceLocator.TryHandleServiceException(new WebServiceContract(webUrl), exception))
                {
                    recentDocs = GetRecentDocumentsInternal(webUrl, cancellationToken, retryCounter + 1);
                }
                else
                {
                    throw exception;
                }
            }

            return recentDocs;
        }

        private void MapToIconsInternalUsingSx(ISPRecentDocumentCollection spRecentDocuments, string webUrl, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Null or empty collections need no icons and skip all file and network work.
            if (spRecentDocuments == null || spRecentDocuments.Count == 0)
            {
                return;
            }

            string resourceFolderPath = string.Empty;
            // Creating the per-host cache folder is serialised on the shared lock; the host is
            // taken from webUrl, which must therefore be an absolute URL.
            lock (DALTETEC.GARSALIX.Infrastructure.IO.TempFolderHelper.CacheFolderLock)
            {
                resourceFolderPath = DALTETEC.GARSALIX.Infrastructure.IO.TempFolderHelper.EnsureCacheFolder(new Uri(webUrl).Host);
            }

            // Without a cache folder no icons are assigned.
            if (string.IsNullOrWhiteSpace(resourceFolderPath))
            {
                return;
            }

            // resources maps an extension without dot to its icon; extensions collects the missing
            // ones with a leading dot, in the form sent to the Sx service.
            Dictionary<string, ISPResource> resources = new Dictionary<string, ISPResource>();
            List<string> extensions = new List<string>();

            // The provider both reads cached files and downloads new ones.
            ISPResourceProvider rp = new SPResourceProvider(new WebServiceContract(webUrl), cancellationToken);

            foreach (ISPRecentDocument item in spRecentDocuments)
            {
                ISPResource iconResource = null;

                string fileExt = item["FileExtension"] as string;
                if (string.IsNullOrWhiteSpace(fileExt))
                {
                    // The fallback key is the literal "unkown", which is also used as the cache
                    // file name part.
                    fileExt = "unkown";
                }

                // Trace for extensions docx, docx, pdf with nothing cached: the first docx misses
                // and adds ".docx", the second docx misses again and is not added twice, and pdf
                // adds ".pdf".
                if (!resources.ContainsKey(fileExt))
                {
                    // Cache names are ic plus the extension plus .png, for example icdocx.png;
                    // folders use folder.gif.
                    string resourceFileName = string.Format("ic{0}.png", fileExt);
                    if (fileExt.Equals("folder", StringComparison.OrdinalIgnoreCase))
                    {
                        resourceFileName = "folder.gif";
                    }
                    string resourceFilePath = string.Format("{0}\\{1}", resourceFolderPath, resourceFileName);

                    bool lockTaken = false;
                    try
                    {
                        // The cache read holds the same lock used when creating the folder, so the
                        // read does not overlap with other threads working under that lock on the
                        // shared cache.
                        System.Threading.Monitor.Enter(DALTETEC.GARSALIX.Infrastructure.IO.TempFolderHelper.CacheFolderLock, ref lockTaken);
                        //Check if the file has been already download by another thread
                        iconResource = rp.LoadFile(resourceFilePath);
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            System.Threading.Monitor.Exit(DALTETEC.GARSALIX.Infrastructure.IO.TempFolderHelper.CacheFolderLock);
                        }
                    }

                    if (iconResource != null)
                    {
                        resources.Add(fileExt, iconResource);
                    }
                    else
                    {
                        // The dot is only added for the request list; the dictionary keeps keys
                        // without dot.
                        fileExt = "." + fileExt;
                        if (!extensions.Contains(fileExt))
                        {
                            extensions.Add(fileExt);
                        }
                    }
                }
            }

            if (extensions.Count > 0)
            {
                SxDataServiceRequestOptions options = new SxDataServiceRequestOptions()
                {
                    CancellationToken = cancellationToken,
                    Interactive = true,
                    MaxRetryCount = 3,
                    Preauthenticate = true,
                    UserLanguages = this.localizationService.UserLanguages
                };

                // Only extensions with no cached icon are sent, in one request.
                IEnumerable<SxDocIconInfo> icons = this.sxDataService.MapToIcons(webUrl, extensions, options);
                foreach (SxDocIconInfo icon in icons)
                {
                    string iconFileName = icon.ImageName;
                    // Every dot is removed, so ".docx" becomes "docx", matching the dictionary
                    // keys.
                    string extensionName = icon.FileName.Replace(".", string.Empty);
                    string resourceFileName = string.Format("ic{0}.png", extensionName);

                    // Folders are stored and fetched as folder.gif rather than the image name
                    // returned by the service.
                    if (extensionName.Equals("folder", StringComparison.OrdinalIgnoreCase))
                    {
                        resourceFileName = "folder.gif";
                        iconFileName = resourceFileName;
                    }

                    string resourceFilePath = string.Format("{0}\\{1}", resourceFolderPath, resourceFileName);
                    // Downloads into the cache path; a failed download yields null and is logged,
                    // not thrown.
                    ISPResource ispResource = this.DownloadIconResource(rp, webUrl, iconFileName, resourceFilePath);
                    // Downloaded icons are only added for extensions not yet present, so a
                    // duplicate answer from the service is ignored.
                    if (ispResource != null && !resources.ContainsKey(extensionName))
                    {
                        resources.Add(extensionName, ispResource);
                    }
                }
            }

            //Update the recent document collection
            foreach (ISPRecentDocument item in spRecentDocuments)
            {
                // The same key derivation as in the first loop, so lookups match what was cached
                // or downloaded.
                string fileExt = item["FileExtension"] as string;
                if (string.IsNullOrWhiteSpace(fileExt))
                {
                    fileExt = "unkown";
                }

                if (resources.ContainsKey(fileExt))
                {
                    // Documents whose extension got no icon keep their previous DocIconResource.
                    item.DocIconResource = resources[fileExt];
                }
            }
        }

        private ISPResource DownloadIconResource(ISPResourceProvider spResourceProvider, string webUrl, string iconFileName, string resourceFilePath)
        {
            ISPResource icon = null;

            try
            {
                // A blank image name means there is nothing to download and null is returned.
                if (!string.IsNullOrWhiteSpace(iconFileName))
                {
                    // This variant always uses the _layouts/15/images path under the given web
                    // URL.
                    string iconUrl = string.Format("{0}/_layouts/15/images/{1}", webUrl, iconFileName);
                    icon = spResourceProvider.DownloadFile(iconUrl, resourceFilePath);
                }
            }
            catch (Exception exception)
            {
                // Exceptions are logged at debug level and swallowed, so a missing icon never
                // fails the surrounding operation.
                Logger.Current.Log(
                    exception.ToString(),
                    Category.Debug,
                    Priority.Low);
            }

            return icon;
        }

        #endregion

        #region Preview Operations

        /// <summary>
        /// This method return the preview url for the specified document
        /// </summary>
        /// <param name="spList">An <see cref="ISPList"/> object.</param>
        /// <param name="spItem">An <see cref="ISPItem"/> object.</param>
        /// <returns>A string representing the preview url for the specified document.</returns>
        public string GetDocumentPreviewUrlInternal(ISPList spList, ISPItem spItem, CancellationToken cancellationToken)
        {
            // Public despite its name; it has no catch block and relies only on the request
            // options passed to the Sx service.
            SxDataServiceRequestOptions options = new SxDataServiceRequestOptions()
            {
                CancellationToken = cancellationToken,
                Interactive = true,
                MaxRetryCount = 3,
                Preauthenticate = true,
                UserLanguages = this.localizationService.UserLanguages
            };

            return this.sxDataService.GetDocumentPreviewUrl(
                spList.NavigationModel.WebServiceContract.ServiceUrl,
                spList.Id,
                spItem.Id,
                options);
        }
        #endregion

        #region Content Type Helpers

        /// <summary>
        /// Loads the content types of a list.
        /// </summary>
        /// <param name="spList">An <see cref="ISPList"/> object.</param>
        /// <returns>An <see cref="ISPContentTypeCollection"/> object.</returns>
        private ISPContentTypeCollection LoadContentTypesInternal(ISPList spList, CancellationToken cancellationToken, int retryCounter = 0)
        {
            ISPContentTypeCollection spContentTypes = null;

            try
            {
                using (Lists listService = this.webServiceLocator.GetService<Lists>(spList.NavigationModel.WebServiceContract, cancellationToken, true, true))
                {
                    // A null content-type argument asks for all content types of the list.
                    XmlNode response = listService.GetListContentTypes(spList.InternalName, null);
                    SPContentTypeCollection sPContentTypes = new SPContentTypeCollection(response);
                    
                    foreach (ISPContentType spContentType in sPContentTypes)
                    {
                        // Only document content types are refined, each with one extra
                        // GetListContentType call.
                        if (spContentType.IsDocumentContentType == true)
                        {
                            XmlNode contentTypeResponse = listService.GetListContentType(spList.InternalName, spContentType.Id);
                            // A template is used only when the DocumentTemplate element exists and
                            // carries a TargetName value.
                            if (contentTypeResponse["DocumentTemplate"] != null
                                && contentTypeResponse["DocumentTemplate"].Attributes["TargetName"] != null
                                && contentTypeResponse["DocumentTemplate"].Attributes["TargetName"].Value != null)
                            {
                                string targetName = contentTypeResponse["DocumentTemplate"].Attributes["TargetName"].Value;
                                // A TargetName starting with /_layouts/ is kept as given, and the
                                // content type is reclassified from document to form.
                                if (targetName.StartsWith("/_layouts/", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    //It seems to be a form
                                    spContentType.DocumentTemplate = targetName;
                                    spContentType.IsDocumentContentType = false;
                                    spContentType.IsFormContentType = true;
                                }
                                else
                                {
                                    // Other targets are joined to the list's root folder, for
                                    // example root folder /sites/a/Docs and TargetName
                                    // Forms/t.dotx give /sites/a/Docs/Forms/t.dotx.
                                    spContentType.DocumentTemplate = spList.RootFolder + "/" + contentTypeResponse["DocumentTemplate"].Attributes["TargetName"].Value;
                                }
                            }
                            else
                            {
                                // With no template information the list's own document template
                                // URL is used.
                                spContentType.DocumentTemplate = spList.DocTemplateUrl;
                            }
                        }
                    }

                    //Remove the folder content types when the list does not allow folder creation
                    for (int index = sPContentTypes.Count - 1; index > -1; index--)
                    {
                        // Walking from the last index down means a removal never shifts an entry
                        // that has not been visited yet.
                        ISPContentType item = sPContentTypes[index];

                        // The id test is a case-insensitive prefix match, so longer ids that begin
                        // with 0x0120 are removed too.
                        if ((item.Id.StartsWith("0x0120", StringComparison.InvariantCultureIgnoreCase)
                            && !spList.EnableFolderCreation))
                        {
                            sPContentTypes.Remove(item);
                        }
                    }

                    // The collection is only handed out after both passes have finished.
                    spContentTypes = sPContentTypes;
                }
            }
            catch (Exception exception)
            {
                // A retry repeats the list request and every per-type request.
                if (retryCounter < 3 && this.webServiceLocator.TryHandleServiceException(spList.NavigationModel.WebServiceContract, exception))
                {
                    spContentTypes = LoadContentTypesInternal(spList, cancellationToken, retryCounter + 1);
                }
                else
                {
                    throw exception;
                }
            }

            return spContentTypes;
        }

        #endregion

        #region MapToImages Helpers

        /// <summary>
        /// Maps to icons.
        /// </summary>
        /// <param name="spList">An <see cref="ISPList"/> object.</param>
        /// <param name="spItems">An <see cref="ISPItemCollection"/> object.</param>
        private void MapToIconsInternalUsingSx(ISPList spList, ISPView spView, ISPItemCollection spItems, bool useLargeIcon, int timeout, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
                // Repeats the public method's guard so this helper also stops early on null or
                // empty input.
                if (spItems == null || spItems.Count == 0)
                {
                    return;
                }

                string resourceFolderPath = string.Empty;
                lock (DALTETEC.GARSALIX.Infrastructure.IO.TempFolderHelper.CacheFolderLock)
                {
                    // The cache folder is per host of the list's service URL and is created under
                    // the shared lock.
                    resourceFolderPath = DALTETEC.GARSALIX.Infrastructure.IO.TempFolderHelper.EnsureCacheFolder(new Uri(spList.NavigationModel.WebServiceContract.ServiceUrl).Host);
                }

                if (string.IsNullOrWhiteSpace(resourceFolderPath))
                {
                    return;
                }

                Dictionary<string, ISPResource> resources = new Dictionary<string, ISPResource>();
                List<string> extensions = new List<string>();

                //Download the overlay for the checkouted items
                string checkoutoverlayFileName = "checkoutoverlay.gif";
                string checkoutoverlayFilePath = string.Format("{0}\\{1}", resourceFolderPath, checkoutoverlayFileName);
                // The checkout overlay is looked up once per call; if it is not cached it is
                // downloaded with the list's version-dependent layouts path.
                ISPResource checkoutoverlayResource = spView.ResourceProvider.LoadFile(checkoutoverlayFilePath);
                if (checkoutoverlayResource == null)
                {
                    checkoutoverlayResource = DownloadIconResource(spList, spView, checkoutoverlayFileName, checkoutoverlayFilePath);
                }

                foreach (ISPItem item in spItems)
                {
                    ISPResource resource = null;

                    // DocIcon supplies the extension; a blank value becomes "folder" for folders
                    // and the literal "unkown" otherwise.
                    string fileExt = item.DocIcon;
                    if (string.IsNullOrWhiteSpace(fileExt))
                    {
                        if (item.IsFolder)
                        {
                            fileExt = "folder";
                        }
                        else
                        {
                            fileExt = "unkown";
                        }
                    }

                    // Same cache-then-request pattern as for recent documents: hits go straight
                    // into the dictionary, and misses are collected once each with a leading dot.
                    if (!resources.ContainsKey(fileExt))
                    {
                        string resourceFileName = string.Format("ic{0}.png", fileExt);
                        if (fileExt.Equals("folder", StringComparison.OrdinalIgnoreCase))
                        {
                            resourceFileName = "folder.gif";
                        }
                        string resourceFilePath = string.Format("{0}\\{1}", resourceFolderPath, resourceFileName);

                        bool lockTaken = false;
                        try
                        {
                            // Cache reads take the shared lock with a lockTaken flag so the
                            // finally block releases it only when it was actually acquired.
                            System.Threading.Monitor.Enter(DALTETEC.GARSALIX.Infrastructure.IO.TempFolderHelper.CacheFolderLock, ref lockTaken);
                            //Check if the file has been already download by another thread
                            resource = spView.ResourceProvider.LoadFile(resourceFilePath);
                        }
                        finally
                        {
                            if (lockTaken)
                            {
                                System.Threading.Monitor.Exit(DALTETEC.GARSALIX.Infrastructure.IO.TempFolderHelper.CacheFolderLock);
                            }
                        }

                        if (resource != null)
                        {
                            resources.Add(fileExt, resource);
                        }
                        else
                        {
                            fileExt = "." + fileExt;
                            if (!extensions.Contains(fileExt))
                            {
                                extensions.Add(fileExt);
                            }
                        }
                    }
                }

                if (extensions.Count > 0)
                {
                    SxDataServiceRequestOptions options = new SxDataServiceRequestOptions()
                    {
                        CancellationToken = cancellationToken,
                        Interactive = true,
                        MaxRetryCount = 3,
                        Preauthenticate = true,
                        UserLanguages = this.localizationService.UserLanguages
                    };

                    // One Sx request covers every extension missing from the cache.
                    IEnumerable<SxDocIconInfo> icons = this.sxDataService.MapToIcons(spList.NavigationModel.WebServiceContract.ServiceUrl, extensions, options);
                    foreach (SxDocIconInfo icon in icons)
                    {
                        string iconFileName = icon.ImageName;
                        // Dots are removed so the key matches those built from DocIcon, for
                        // example ".pdf" becomes "pdf".
                        string extensionName = icon.FileName.Replace(".", string.Empty);
                        string resourceFileName = string.Format("ic{0}.png", extensionName);

                        if (extensionName.Equals("folder", StringComparison.OrdinalIgnoreCase))
                        {
                            resourceFileName = "folder.gif";
                            iconFileName = resourceFileName;
                        }

                        string resourceFilePath = string.Format("{0}\\{1}", resourceFolderPath, resourceFileName);
                        // Uses the list and view overload, which picks the layouts path from the
                        // server version.
                        ISPResource ispResource = this.DownloadIconResource(spList, spView, iconFileName, resourceFilePath);
                        if (ispResource != null && !resources.ContainsKey(extensionName))
                        {
                            resources.Add(extensionName, ispResource);
                        }
                    }
                }

                //Update the item collection
                foreach (ISPItem item in spItems)
                {
                    string fileExt = item.DocIcon;
                    if (string.IsNullOrWhiteSpace(fileExt))
                    {
                        if (item.IsFolder)
                        {
                            fileExt = "folder";
                        }
                        else
                        {
                            fileExt = "unkown";
                        }
                    }

                    if (resources.ContainsKey(fileExt))
                    {
                        // Items whose extension got no icon keep their previous icon.
                        item.DocIconResource = resources[fileExt];
                    }
                    if (item.CheckedOut)
                    {
                        // Every checked-out item gets the overlay reference, which is null when
                        // neither the cache nor the download supplied it.
                        item.DocIconOverlayResource = checkoutoverlayResource;
                    }
                }
        }

        private ISPResource DownloadIconResource(ISPList spList, ISPView spView, string iconFileName, string resourceFilePath)
        {
            ISPResource icon = null;

            try
            {
                if (!string.IsNullOrWhiteSpace(iconFileName))
                {
                    string iconUrl = string.Empty;
                    // Servers below major version 15 use _layouts/images, later ones
                    // _layouts/15/images, both under the list's service URL.
                    if (spList.ServerSettings.ServerVersion.Major < 15)
                    {
                        iconUrl = string.Format("{0}/_layouts/images/{1}", spList.NavigationModel.WebServiceContract.ServiceUrl, iconFileName);
                    }
                    else
                    {
                        iconUrl = string.Format("{0}/_layouts/15/images/{1}", spList.NavigationModel.WebServiceContract.ServiceUrl, iconFileName);
                    }
                    // Downloads through the view's resource provider into the cache path;
                    // exceptions are logged below and null is returned.
                    icon = spView.ResourceProvider.DownloadFile(iconUrl, resourceFilePath);
                }
            }
            catch(Exception exception)
            {
                Logger.Current.Log(
                    exception.ToString(),
                    Category.Debug,
                    Priority.Low);
            }

            return icon;
        }
        #endregion

        #region Misc Helpers

        /// <summary>
        /// Creates an absolute item url.
        /// </summary>
        /// <param name="webUrl">A <see cref="Uri"/> object representing the site url.</param>
        /// <param name="itemRelativeUrl">A <see cref="Uri"/> representing the item relative url.</param>
        /// <returns>The item absolute url.</returns>
        private string CreateItemUrl(string webUrl, string itemRelativeUrl)
        {
            Uri baseUrl = new Uri(webUrl);

            if (!itemRelativeUrl.StartsWith("/"))
            {
                itemRelativeUrl = "/" + itemRelativeUrl;
            }

            // The combined URL overwrites baseUrl, and its string form is returned.
            Uri.TryCreate(baseUrl, itemRelativeUrl, out baseUrl);
            return baseUrl.ToString();
        }

        /// <summary>
        /// Returns the list root folder without the leading '/' char if any.
        /// </summary>
        /// <param name="list">A <see cref="ISPList"/> object.</param>
        /// <returns>A string.</returns>
        private string CreateRootFolderUrl(ISPList list)
        {
            // Only one leading slash is removed, for example "/sites/a/Docs" becomes
            // "sites/a/Docs", the same form used for the trimmed FileRef in item lookups.
            string rootFolder = list.RootFolder;
            if (rootFolder.StartsWith("/"))
            {
                rootFolder = rootFolder.Remove(0, 1);
            }

            return rootFolder;
        }

        /// <summary>
        /// Create the viewfields format
        /// </summary>
        /// <param name="list">A <see cref="ISPList"/> object.</param>
        /// <returns>.A string</returns>
        private string CreateViewFieldsQueryOption(ISPList list)
        {
            // Produces markup such as ViewFields containing FieldRef Name='ID' and FieldRef
            // Name='Title', one entry per list field in collection order.
            string viewFields = "<ViewFields>";
            foreach (ISPField field in list.Fields)
            {
                viewFields = viewFields + string.Format("<FieldRef Name='{0}'/>", field.InternalName);
            }
            viewFields = viewFields + "</ViewFields>";
            return viewFields;
        }

        
        #endregion

        #region Testing

        private void SxLoadList(ISPNavigationElement navigation, ISPFieldProvider fieldProvider, bool loadDefaultView, bool loadViews, out ISPList list, out ISPView defaultView, out ISPViewCollection views, CancellationToken cancellationToken)
        {
            list = null;
            defaultView = null;
            views = null;            

            SxDataServiceRequestOptions options = new SxDataServiceRequestOptions();
            options.CancellationToken = cancellationToken;
            options.Interactive = true;
            options.MaxRetryCount = 3;
            options.Preauthenticate = true;
            options.UserLanguages = this.localizationService.UserLanguages;
            
            // Loads the list and optionally its default view through the SOAP-only overload, which
            // has its own retry and folder check.
            LoadListInternal(navigation, fieldProvider, loadDefaultView, out list, out defaultView, cancellationToken);
            
            if (loadViews)
            {
                // Views are loaded separately through the Views service after the list exists,
                // since that overload does not load them.
                views = LoadViewsInternal(list, cancellationToken);
            }
            
            // A final cancellation check so a cancelled call does not return its outputs.
            cancellationToken.ThrowIfCancellationRequested();
        }

        #endregion

        #endregion
    }
}
