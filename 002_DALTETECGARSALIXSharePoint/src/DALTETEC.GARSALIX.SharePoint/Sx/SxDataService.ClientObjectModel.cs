/*
 * Reads SharePoint list data through the client object model and maps it onto the Sx types: list
 * settings with fields, regional settings and views, list items by CAML query with paging, sub
 * folder names and the Quick Launch tree. It can also add fields to a library from an XML mapping.
 * Each method queues Load calls or changes on the ClientContext and sends them in one ExecuteQuery
 * round trip before reading any loaded property, because reading a property that was not requested
 * throws. The Create helpers turn loaded client objects into Sx objects. The Load...ToContext
 * helpers only queue loads, so their callers must run ExecuteQuery themselves.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using Microsoft.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePoint.Sx
{
    using Web = Microsoft.SharePoint.Client.Web;

    /// <summary>
    /// The <see cref="SxDataService"/>: lists, fields, items, folders and Quick Launch through the client object model.
    /// </summary>
    public partial class SxDataService
    {
        /// <summary>
        /// Name of the folder that GetSubFolderNamesInternal skips, compared without regard to
        /// case.
        /// </summary>
        private const string FORMS_FOLDER_NAME = "Forms";

        /// <summary>
        /// Gets a list with its settings, fields and regional settings, and optionally its default view and views.
        /// </summary>
        /// <param name="clientContext">The client context to the SharePoint web</param>
        /// <param name="listId">The id of the list</param>
        /// <param name="includeDefaultView">If true, the default view will be included</param>
        /// <param name="includeViews">If true, the views will be included</param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns the list</returns>
        public SxList GetList(ClientContext clientContext, Guid listId, bool includeDefaultView, bool includeViews, SxDataServiceRequestOptions requestOptions)
        {
            // Nothing reaches the server yet: the list, web and regional settings are client
            // proxies that are filled only by the ExecuteQuery below.
            Web spWeb = clientContext.Web;
            List spList = spWeb.Lists.GetById(listId);
            RegionalSettings spRegionalSettings = spWeb.RegionalSettings;

            // Only these properties are requested, so reading any other property of spList after
            // the query throws because it was never loaded.
            clientContext.Load(
                spList,
                list => list.BaseType,
                list => list.ForceCheckout,
                list => list.EnableAttachments,
                list => list.EnableFolderCreation,
                list => list.EnableMinorVersions,
                list => list.DefaultViewUrl,
                list => list.DocumentTemplateUrl,
                list => list.ImageUrl,
                list => list.ParentWebUrl);

            // Fields load just the three values that CreateSxFieldCollection reads.
            clientContext.Load(spList.Fields, fields => fields.Include(field => field.InternalName, field => field.Title, field => field.SchemaXml));

            // TimeZone.Id is loaded through a nested path, so the TimeZone object is fetched with
            // only its Id.
            clientContext.Load(
                spRegionalSettings,
                settings => settings.LocaleId,
                settings => settings.AdjustHijriDays,
                settings => settings.CalendarType,
                settings => settings.Time24,
                settings => settings.Collation,
                settings => settings.TimeZone.Id);

            // The default view is fetched with its HtmlSchemaXml when either flag is set, so
            // includeViews alone also brings the default view.
            if (includeDefaultView || includeViews)
            {
                clientContext.Load(spList.DefaultView, view => view.Id, view => view.Title, view => view.DefaultView, view => view.Hidden, view => view.HtmlSchemaXml);
            }

            if (includeViews)
            {
                // Views are loaded without any schema; the default view is part of this collection
                // too.
                clientContext.Load(spList.Views, views => views.Include(view => view.Id, view => view.Title, view => view.DefaultView, view => view.Hidden));
            }

            // One round trip sends everything queued above; an unknown list id or a denied request
            // surfaces here as an exception.
            clientContext.ExecuteQuery();

            // ServerVersion is read from the context after the round trip. LocaleId feeds both
            // Language and Locale, so the two always hold the same number.
            SxList sxList = new SxList()
            {
                BaseType = (int)spList.BaseType,
                ServerVersion = clientContext.ServerVersion,
                ForceCheckout = spList.ForceCheckout,
                EnableAttachments = spList.EnableAttachments,
                EnableFolderCreation = spList.EnableFolderCreation,
                EnableMinorVersions = spList.EnableMinorVersions,
                DefaultViewUrl = spList.DefaultViewUrl,
                DocTemplateUrl = spList.DocumentTemplateUrl,
                WebFullUrl = spList.ParentWebUrl,
                ImageUrl = spList.ImageUrl,
                RegionalSettings = new SxRegionalSettings()
                {
                    Language = (int)spRegionalSettings.LocaleId,
                    Locale = (int)spRegionalSettings.LocaleId,
                    AdvanceHijri = spRegionalSettings.AdjustHijriDays,
                    CalendarType = spRegionalSettings.CalendarType,
                    Time24 = spRegionalSettings.Time24,
                    TimeZone = spRegionalSettings.TimeZone.Id,
                    SortOrder = spRegionalSettings.Collation
                },
                Fields = this.CreateSxFieldCollection(spList.Fields)
            };

            if (includeDefaultView || includeViews)
            {
                sxList.DefaultView = this.CreateSxView(spList.DefaultView);
                // CreateSxView sets no schema, so the HTML schema loaded above is copied in here;
                // the views in sxList.Views carry none.
                sxList.DefaultView.SchemaXml = spList.DefaultView.HtmlSchemaXml;
            }

            if (includeViews)
            {
                // Views stays null unless includeViews is true, so a caller can tell "not
                // requested" (null) from "no views" (empty).
                sxList.Views = new SxViewCollection();

                foreach (View spView in spList.Views)
                {
                    sxList.Views.Add(this.CreateSxView(spView));
                }
            }

            return sxList;
        }

        /// <summary>
        /// Internal. Gets the fields of a list.
        /// </summary>
        private SxFieldCollection GetListFieldsInternal(ClientContext clientContext, Guid listId, SxDataServiceRequestOptions requestOptions)
        {
            // Uses the same field projection as GetList, so the fields returned here match those
            // in SxList.Fields.
            List spList = clientContext.Web.Lists.GetById(listId);

            clientContext.Load(spList.Fields, fields => fields.Include(field => field.InternalName, field => field.Title, field => field.SchemaXml));
            clientContext.ExecuteQuery();

            return this.CreateSxFieldCollection(spList.Fields);
        }

        /// <summary>
        /// Internal. Gets the items of a list selected by a CAML query, with the values of the given fields.
        /// </summary>
        private SxItemCollection GetListItemsInternal(ClientContext clientContext, Guid listId, SxCamlQuery camlQuery, SxFieldCollection fields, SxDataServiceRequestOptions requestOptions)
        {
            List spList = clientContext.Web.Lists.GetById(listId);

            // FolderServerRelativeUrl limits the query to one folder, and DatesInUtc decides how
            // date values come back.
            CamlQuery spCamlQuery = new CamlQuery()
            {
                ViewXml = camlQuery.ViewXml,
                FolderServerRelativeUrl = camlQuery.FolderServerRelativeUrl,
                DatesInUtc = camlQuery.DatesInUtc
            };

            // A caller asks for the next page by passing back the position returned with the
            // previous page; with no position the query starts at the first item.
            if (camlQuery.ListItemCollectionPosition != null)
            {
                spCamlQuery.ListItemCollectionPosition = new ListItemCollectionPosition() { PagingInfo = camlQuery.ListItemCollectionPosition.PagingInfo };
            }

            ListItemCollection spItems = spList.GetItems(spCamlQuery);
            // Every item is loaded with all its field values; narrowing to the requested fields
            // happens on the client below.
            clientContext.Load(spItems);
            clientContext.ExecuteQuery();

            SxItemCollection items = new SxItemCollection();

            foreach (ListItem spItem in spItems)
            {
                Dictionary<string, object> fieldValues = new Dictionary<string, object>();
                Dictionary<string, object> itemValues = spItem.FieldValues;

                // With a non-empty field list only those internal names are kept, and a name the
                // item has no value for is left out rather than stored as null. For example,
                // fields Title and Modified on an item lacking Modified give a dictionary holding
                // just Title. With null or no fields, the item's own FieldValues dictionary is
                // handed over as is.
                if (fields != null && fields.Count > 0)
                {
                    foreach (SxField field in fields)
                    {
                        object value;
                        if (itemValues.TryGetValue(field.InternalName, out value))
                        {
                            fieldValues[field.InternalName] = value;
                        }
                    }
                }
                else
                {
                    fieldValues = itemValues;
                }

                items.Add(new SxItem(fieldValues));
            }

            // The position is non-null only when the server returned one, and a null position on
            // the result is what callers test to know there is no further page.
            if (spItems.ListItemCollectionPosition != null)
            {
                items.ListItemCollectionPosition = new SxListItemCollectionPosition() { PagingInfo = spItems.ListItemCollectionPosition.PagingInfo };
            }

            return items;
        }

        /// <summary>
        /// Internal. Adds the mail fields described by the field mappings (Field elements with Generate="TRUE") to a library.
        /// </summary>
        private bool ExtendToMailLibraryInternal(ClientContext clientContext, Guid listId, XmlDocument fieldMappingsXml, SxDataServiceRequestOptions requestOptions)
        {
            // With no mapping document there is nothing to add, so no request is made and false is
            // returned.
            if (fieldMappingsXml == null || fieldMappingsXml.DocumentElement == null)
            {
                return false;
            }

            List spList = clientContext.Web.Lists.GetById(listId);
            bool hasChanges = false;

            // The XPath //Field matches Field elements at any depth of the document, not only
            // children of the root.
            foreach (XmlNode fieldMappingXml in fieldMappingsXml.DocumentElement.SelectNodes("//Field"))
            {
                bool generate;
                bool addToDefaultView;
                string schemaXml;
                string title;

                // ConvertFieldMappingXml reads from the element whether the field is generated,
                // whether it goes into the default view, its schema XML and an optional display
                // title.
                this.ConvertFieldMappingXml(fieldMappingXml, out generate, out addToDefaultView, out schemaXml, out title);

                if (generate && !string.IsNullOrWhiteSpace(schemaXml))
                {
                    // AddFieldInternalNameHint tells the server to take the internal name from the
                    // schema's Name attribute rather than from the display name. The field is only
                    // queued here and is created at the ExecuteQuery below.
                    Field spField = spList.Fields.AddFieldAsXml(schemaXml, addToDefaultView, AddFieldOptions.AddFieldInternalNameHint);

                    if (!string.IsNullOrWhiteSpace(title))
                    {
                        // Setting Title after creation lets the display name differ from the name
                        // given in the schema.
                        spField.Title = title;
                        spField.Update();
                    }

                    hasChanges = true;
                }
            }

            // All new fields, the title updates and the list update go to the server in one
            // ExecuteQuery. When no mapping had Generate set together with a schema, the server is
            // never contacted and false is returned.
            if (hasChanges)
            {
                spList.Update();
                clientContext.ExecuteQuery();
            }

            return hasChanges;
        }

        /// <summary>
        /// Internal. Checks whether a folder has sub folders (the library's Forms folder not counted).
        /// </summary>
        private bool FolderHasSubFoldersInternal(ClientContext clientContext, Guid listId, string folderUrl)
        {
            // True only when at least one sub folder other than Forms exists; a folder that holds
            // nothing but a Forms folder gives false.
            IList<string> subFolderNames = this.GetSubFolderNamesInternal(clientContext, listId, folderUrl);

            return subFolderNames != null && subFolderNames.Count > 0;
        }

        /// <summary>
        /// Internal. Gets the names of the sub folders of a folder (the library's Forms folder left out).
        /// </summary>
        /// <param name="clientContext">The client context to the SharePoint web</param>
        /// <param name="listId">The id of the list</param>
        /// <param name="folderUrl">The folder url; null for the root folder of the list</param>
        /// <returns>Returns the sub folders names for the given list and folder url</returns>
        private IList<string> GetSubFolderNamesInternal(ClientContext clientContext, Guid listId, string folderUrl)
        {
            Folder folder;

            // A null, empty or whitespace URL selects the list's root folder.
            if (string.IsNullOrWhiteSpace(folderUrl))
            {
                folder = clientContext.Web.Lists.GetById(listId).RootFolder;
            }
            else
            {
                string serverRelativeUrl = folderUrl;
                Uri absoluteUri;
                // An absolute URL is reduced to its unescaped path, so a path of
                // /sites/a/Shared%20Documents becomes /sites/a/Shared Documents. A value that is
                // not absolute is used unchanged as a server relative URL.
                if (Uri.TryCreate(folderUrl, UriKind.Absolute, out absoluteUri))
                {
                    serverRelativeUrl = Uri.UnescapeDataString(absoluteUri.AbsolutePath);
                }

                folder = clientContext.Web.GetFolderByServerRelativeUrl(serverRelativeUrl);
            }

            // Only the names of direct sub folders are loaded, so folders nested deeper are not
            // listed.
            clientContext.Load(folder, f => f.ServerRelativeUrl);
            clientContext.Load(folder.Folders, folders => folders.Include(f => f.Name));
            clientContext.ExecuteQuery();

            List<string> subFolderNames = new List<string>();

            foreach (Folder subFolder in folder.Folders)
            {
                // This check runs at whatever folder is queried, so a sub folder named Forms, in
                // any casing, is left out even below the library root.
                if (!subFolder.Name.Equals(FORMS_FOLDER_NAME, StringComparison.OrdinalIgnoreCase))
                {
                    subFolderNames.Add(subFolder.Name);
                }
            }

            return subFolderNames;
        }

        /// <summary>
        /// Gets the navigation nodes of the Quick Launch of the web; null when the web has no Quick Launch or it is empty.
        /// </summary>
        private SxNavigationNodeCollection GetQuickLaunchNavigationInternal(ClientContext clientContext, SxWeb web, SxNavigationOptions navigationOptions, SxDataServiceRequestOptions requestOptions)
        {
            SxNavigationNodeCollection navigationNodeCollection = null;

            try
            {
                // Title and Url are loaded for the top nodes and their children, together with the
                // Children collection of each child.
                NavigationNodeCollection quickLaunch = clientContext.Web.Navigation.QuickLaunch;

                clientContext.Load(
                    quickLaunch,
                    nodes => nodes.Include(
                        node => node.Title,
                        node => node.Url,
                        node => node.Children.Include(
                            child => child.Title,
                            child => child.Url,
                            child => child.Children)));

                clientContext.ExecuteQuery();

                navigationNodeCollection = this.ParseQuickLaunchNavigation(quickLaunch, web, requestOptions);
            }
            catch (Exception ex)
            {
                // Any failure of the load or of the parsing is logged at high priority and leaves
                // the result null instead of propagating to the caller.
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }

            // An empty collection becomes null, so callers only need a null test to know there is
            // nothing to show.
            if (navigationNodeCollection != null && navigationNodeCollection.Count == 0)
            {
                navigationNodeCollection = null;
            }

            return navigationNodeCollection;
        }

        /// <summary>
        /// Loads the properties of the lists that a <see cref="SxListInfo"/> needs (and the fields when the user may read them).
        /// </summary>
        /// <param name="clientContext">The connection's client context</param>
        /// <param name="spListCollection">The lists</param>
        /// <param name="withFields">true to also load what needs more than read permission on each list (its fields)</param>
        private void LoadSxListInfoCollectionPropertiesToContext(ClientContext clientContext, ListCollection spListCollection, bool withFields)
        {
            // Fields are requested only on demand because reading them needs more than read
            // permission on each list; with withFields false, reading a list's Fields after the
            // query throws because it was never loaded.
            if (withFields)
            {
                clientContext.Load(
                    spListCollection,
                    lists => lists.Include(
                        list => list.Id,
                        list => list.Title,
                        list => list.Hidden,
                        list => list.BaseTemplate,
                        list => list.BaseType,
                        list => list.DefaultViewUrl,
                        list => list.Fields.Include(field => field.InternalName)));
            }
            else
            {
                clientContext.Load(
                    spListCollection,
                    lists => lists.Include(
                        list => list.Id,
                        list => list.Title,
                        list => list.Hidden,
                        list => list.BaseTemplate,
                        list => list.BaseType,
                        list => list.DefaultViewUrl));
            }
        }

        /// <summary>
        /// Loads the properties of the webs that a <see cref="SxWebInfo"/> needs.
        /// </summary>
        private void LoadSxWebInfoCollectionPropertiesToContext(ClientContext clientContext, WebCollection spWebCollection)
        {
            // The server version decides the projection. A major version of 15 or higher also
            // loads WebTemplate, while 14 or lower, or a null version, loads without it.
            Version serverVersion = this.GetServerVersionInternal(clientContext);

            if (serverVersion != null && serverVersion.Major > 14)
            {
                clientContext.Load(
                    spWebCollection,
                    webs => webs.Include(
                        web => web.Id,
                        web => web.ServerRelativeUrl,
                        web => web.Title,
                        web => web.QuickLaunchEnabled,
                        web => web.WebTemplate));
            }
            else
            {
                clientContext.Load(
                    spWebCollection,
                    webs => webs.Include(
                        web => web.Id,
                        web => web.ServerRelativeUrl,
                        web => web.Title,
                        web => web.QuickLaunchEnabled));
            }
        }

        /// <summary>
        /// Builds one SxField per field in the order the server returned them; each field must
        /// already have InternalName, Title and SchemaXml loaded.
        /// </summary>
        private SxFieldCollection CreateSxFieldCollection(FieldCollection spFields)
        {
            SxFieldCollection fields = new SxFieldCollection();

            foreach (Field spField in spFields)
            {
                fields.Add(new SxField(spField.InternalName, spField.Title, spField.SchemaXml));
            }

            return fields;
        }

        /// <summary>
        /// Name holds the view id in the "B" format, which is 32 hexadecimal digits in hyphenated
        /// groups inside braces, upper-cased here. The view must have Id, Title, DefaultView and
        /// Hidden loaded.
        /// </summary>
        private SxView CreateSxView(View spView)
        {
            return new SxView()
            {
                Name = spView.Id.ToString("B").ToUpperInvariant(),
                Title = spView.Title,
                DefaultView = spView.DefaultView,
                Hidden = spView.Hidden
            };
        }
    }
}
