using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using DALTETEC.GARSALIX.Infrastructure;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePoint.Net;
using DALTETEC.GARSALIX.SharePoint.WebServices;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Search.Query;
using Microsoft.SharePoint.Client.Utilities;

namespace DALTETEC.GARSALIX.SharePoint.Sx
{
    using Web = Microsoft.SharePoint.Client.Web;

    /// <summary>
    /// The <see cref="SxDataService"/>
    /// </summary>
    public partial class SxDataService
    {
        /// <summary>
        ///   Constructs a new <see cref = "SxDataService" /> for given settings
        /// </summary>
        /// <param name="connectionManager"> The assoziated connection manager. </param>
        public SxDataService(SpConnectionManager connectionManager)
        {
            // Every public member reaches the server through ConnectionManager, so a null manager
            // is rejected here rather than at first use.
            if (connectionManager == null)
            {
                throw new ArgumentNullException("connectionManager");
            }

            this.ConnectionManager = connectionManager;
        }

        /// <summary>
        /// Returns the server version
        /// </summary>
        /// <param name="clientContext">The client context to the SharePoint web</param>
        /// <returns>The SharePoint version</returns>
        public Version GetServerVersion(ClientContext clientContext)
        {
            return this.GetServerVersionInternal(clientContext);
        }

        /// <summary>
        /// Internal. Returns the server version
        /// </summary>
        /// <param name="clientContext">The client context to the SharePoint web</param>
        /// <returns>The SharePoint version</returns>
        private Version GetServerVersionInternal(ClientContext clientContext)
        {
            // ServerObjectIsNull has no value until the web has come back from the server once,
            // and ServerVersion is only filled by a completed request. A cheap Id load forces that
            // request. When the web was already fetched, no extra round trip is made.
            if (!clientContext.Web.ServerObjectIsNull.HasValue)
            {
                this.LoadSpWebIdPropertyToContext(clientContext);
                clientContext.ExecuteQuery();
            }

            return clientContext.ServerVersion;
        }

        /// <summary>
        /// Searches for recent documents
        /// </summary>
        /// <param name="webUrl">The url to the SharePoint web</param>
        /// <param name="requestOptions"><see cref="SxDataService"/> request options</param>
        /// <returns>Returns a <see cref="SxSearchResult"/> instance with the search result for recent documents</returns>
        public SxSearchResult FindRecentDocuments(string webUrl, SxDataServiceRequestOptions requestOptions)
        {
            using (SpClientContext clientContext = this.ConnectionManager.CreateClientContext(new SpConnectionRequest(webUrl, requestOptions.UserLanguages, requestOptions.CancellationToken, requestOptions.Preauthenticate, requestOptions.Interactive)))
            {
                return this.FindRecentDocuments(clientContext, webUrl);
            }
        }

        /// <summary>
        /// Internal. Searches for recent documents
        /// </summary>
        /// <param name="clientContext">The client context to the SharePoint web</param>
        /// <param name="webUrl">The url to the SharePoint web</param>
        /// <returns>Returns a <see cref="SxSearchResult"/> instance with the search result for recent documents</returns>
        private SxSearchResult FindRecentDocuments(ClientContext clientContext, string webUrl)
        {
            SxSearchResult searchResult = null;

            // http://msdn.microsoft.com/en-us/library/jj163093(v=office.15).aspx
            KeywordQuery keywordQuery = new KeywordQuery(clientContext)
            {
                QueryText = "*", // *: All Docs (SharePoint 2011: IsDocument:1)
                QueryTemplate = "(AuthorOwsUser:{User.AccountName} OR EditorOwsUser:{User.AccountName}) AND IsDocument:1 AND -Title:OneNote_DeletedPages AND -Title:OneNote_RecycleBin NOT(FileExtension:mht OR FileExtension:aspx OR FileExtension:html OR FileExtension:htm OR FileExtension:url OR FileExtension:lnk OR FileExtension:website)", // SharePoint 2013
                RowLimit = 50, // default & max is 50
                EnableSorting = true,
                TrimDuplicates = true,
                BypassResultTypes = false
            };

            // Newest documents come first. This only takes effect because EnableSorting is set.
            keywordQuery.SortList.Add("LastModifiedTime", SortDirection.Descending);
            // Only these managed properties are returned, and each row's dictionary is keyed by
            // these names.
            keywordQuery.SelectProperties.Add("Title");
            keywordQuery.SelectProperties.Add("Path");
            keywordQuery.SelectProperties.Add("Filename");
            keywordQuery.SelectProperties.Add("FileExtension");
            keywordQuery.SelectProperties.Add("Modified");
            keywordQuery.SelectProperties.Add("ModifiedBy");
            keywordQuery.SelectProperties.Add("LinkingUrl");

            SearchExecutor searchExec = new SearchExecutor(clientContext);
            ClientResult<ResultTableCollection> results = searchExec.ExecuteQuery(keywordQuery);

            // The ClientResult values are filled only by this round trip, so results.Value must
            // not be read before it.
            clientContext.ExecuteQuery();

            // Only the first result table, the main results, is used. No table gives null, while a
            // table with no rows gives an empty SxSearchResult.
            ResultTable resultTable = results.Value.FirstOrDefault();

            if (resultTable != null)
            {
                searchResult = new SxSearchResult();

                foreach (Dictionary<string, object> resultRow in resultTable.ResultRows)
                {
                    searchResult.Add(new SxSearchResultItem() { Properties = resultRow });
                }
            }

            return searchResult;
        }

        /// <summary>
        /// Gets a <see cref="ClientContext"/> instance for the given web Url
        /// </summary>
        /// <param name="webUrl">The site or web URL</param>
        /// <param name="requestOptions"><see cref="SxDataService"/> request options</param>
        /// <returns>Returns a <see cref="ClientContext"/> instance for the given web Url</returns>
        public ClientContext GetClientContext(string webUrl, SxDataServiceRequestOptions requestOptions)
        {
            return this.GetClientContextInternal(webUrl, requestOptions, true);
        }

        /// <summary>
        /// Gets a <see cref="ClientContext"/> instance for the given web Url
        /// </summary>
        /// <param name="webUrl">The site or web URL</param>
        /// <param name="requestOptions"><see cref="SxDataService"/> request options</param>
        /// <param name="ensureConnection">If true, connection will be ensured by request e.g. the web id</param>
        /// <param name="attempt">The attempt count</param>
        /// <returns>Returns a <see cref="ClientContext"/> instance for the given web Url</returns>
        private ClientContext GetClientContextInternal(string webUrl, SxDataServiceRequestOptions requestOptions, bool ensureConnection, int attempt = 0)
        {
            ClientContext clientContext = null;

            try
            {
                // Not wrapped in using because the context is returned to the caller. The caller
                // owns it and has to dispose it.
                SpClientContext connectionTestedClientContext = this.ConnectionManager.CreateClientContext(new SpConnectionRequest(webUrl, requestOptions.UserLanguages, requestOptions.CancellationToken, requestOptions.Preauthenticate, requestOptions.Interactive));

                // A round trip for the web Id makes authentication and connection errors surface
                // here, inside the retry logic, rather than at the caller's first query.
                if (ensureConnection)
                {
                    Web spWeb = connectionTestedClientContext.Web;

                    if (!spWeb.IsPropertyAvailableOrInstantiated(web => web.Id))
                    {
                        this.LoadSpWebIdPropertyToContext(connectionTestedClientContext, spWeb);
                        connectionTestedClientContext.ExecuteQuery();
                    }
                }

                clientContext = connectionTestedClientContext;
            }
            catch (Exception ex)
            {
                // Retries only while attempt is below MaxRetryCount and the connection manager
                // reports that it handled the error. attempt starts at 0, so a MaxRetryCount of 2
                // allows up to three tries in total. A MaxRetryCount of 0 means the first error is
                // thrown.
                if ((attempt < requestOptions.MaxRetryCount) && (this.ConnectionManager.TroubleshootConnectionError(webUrl, ex)))
                {
                    clientContext = this.GetClientContextInternal(webUrl, requestOptions, ensureConnection, attempt + 1);
                }
                else
                {
                    throw ex;
                }
            }

            return clientContext;
        }

        /// <summary>
        /// Loads the Id property of a web instance to a given Sharepoint client context
        /// </summary>
        /// <param name="clientContext">The connection's client context</param>
        private void LoadSpWebIdPropertyToContext(ClientContext clientContext)
        {
            Web spWeb = clientContext.Web;

            // This only queues the load, and the caller must run ExecuteQuery. The guard avoids
            // loading a property twice.
            if (!spWeb.IsPropertyAvailableOrInstantiated(web => web.Id))
            {
                clientContext.Load(
                    spWeb,
                    web => web.Id);
            }
        }

        /// <summary>
        /// Loads the Id property of a web instance to a given Sharepoint client context
        /// </summary>
        /// <param name="clientContext">The connection's client context</param>
        /// <param name="spWeb">The Sharepoint web context of the connection's client context</param>
        private void LoadSpWebIdPropertyToContext(ClientContext clientContext, Web spWeb)
        {
            if (!spWeb.IsPropertyAvailableOrInstantiated(web => web.Id))
            {
                clientContext.Load(
                    spWeb,
                    web => web.Id);
            }
        }

        /// <summary>
        /// Returns the current language of the web, based on the current user context. This method always
        /// uses HTTP WebRequest and does not utilize SharePoint CSOM.
        /// </summary>
        /// <param name="clientContext">The client context to the SharePoint web</param>
        /// <param name="requestOptions"><see cref="SxDataService"/> request options</param>
        /// <returns>Returns the current language of the web, based on the current user context</returns>
        public System.Globalization.CultureInfo GetCurrentWebLanguage(ClientContext clientContext, SxDataServiceRequestOptions requestOptions)
        {
            return this.GetCurrentWebLanguageInternal(clientContext, requestOptions);
        }

        /// <summary>
        /// Internal. Returns the current language of the web, based on the current user context. This method always
        /// uses HTTP WebRequest and does not utilize SharePoint CSOM.
        /// </summary>
        /// <param name="clientContext">The client context to the SharePoint web</param>
        /// <param name="requestOptions"><see cref="SxDataService"/> request options</param>
        /// <returns>Returns the current language of the web, based on the current user context</returns>
        private System.Globalization.CultureInfo GetCurrentWebLanguageInternal(ClientContext clientContext, SxDataServiceRequestOptions requestOptions)
        {
            System.Globalization.CultureInfo currentWebLanguage = null;

            try
            {
                // The context URL serves as the web URL for the download.
                string pageString = this.DownloadCurrentWebLanguagePage(clientContext.Url, requestOptions);

                if (!string.IsNullOrWhiteSpace(pageString))
                {
                    currentWebLanguage = this.ParseCurrentWebLanguageFromPage(pageString);
                }
            }
            catch (Exception)
            {
            }

            // Null means the language could not be determined, whether from a failed download, a
            // missing lang attribute or an unknown culture name.
            return currentWebLanguage;
        }

        /// <summary>
        /// Internal. Downloads a page for the given webUrl to parse the current web language. This method
        /// always uses HTTP WebRequest and does not utilize SharePoint CSOM.
        /// </summary>
        /// <param name="webUrl">The site or web URL</param>
        /// <param name="requestOptions"><see cref="SxDataService"/> request options</param>
        /// <returns>Returns the page string</returns>
        private string DownloadCurrentWebLanguagePage(string webUrl, SxDataServiceRequestOptions requestOptions)
        {
            string pageString = null;

            try
            {
                using (SpWebClient wc = this.ConnectionManager.CreateWebClient(new SpConnectionRequest(webUrl, requestOptions.UserLanguages, requestOptions.CancellationToken, requestOptions.Preauthenticate, requestOptions.Interactive)))
                {
                    // The page is fetched over plain HTTP with the connection manager's
                    // credentials. The path is appended to webUrl, so webUrl is expected without a
                    // trailing slash.
                    byte[] webData = wc.DownloadData(webUrl + "/_layouts/success.aspx");
                    pageString = Encoding.UTF8.GetString(webData);
                }
            }
            catch
            {
            }

            return pageString;
        }

        /// <summary>
        /// Internal. Parses the current web language from a given html page. This method
        /// does not use the SharePoint Client Object Model (CSOM).
        /// </summary>
        /// <param name="pageString">The page string</param>
        /// <returns>Returns the current web language</returns>
        private System.Globalization.CultureInfo ParseCurrentWebLanguageFromPage(string pageString)
        {
            System.Globalization.CultureInfo currentWebLanguage = null;

            if (!string.IsNullOrWhiteSpace(pageString))
            {
                // Splitting on '<' makes every fragment begin with a tag name, so the html element
                // is found by a StartsWith test and no HTML parser is needed.
                string[] returnValueNodes = pageString.Split(new[] { '<' }, StringSplitOptions.RemoveEmptyEntries);

                if ((returnValueNodes != null) && (returnValueNodes.Length > 0))
                {
                    foreach (string currentNode in returnValueNodes)
                    {
                        if (currentNode.StartsWith("html", StringComparison.OrdinalIgnoreCase))
                        {
                            string nodeValue = currentNode.ToLowerInvariant();

                            // Only the first fragment starting with html is examined. If it has no
                            // lang attribute, parsing stops and null is returned.
                            if (!nodeValue.Contains("lang="))
                            {
                                break;
                            }

                            // The html tag is split on double quotes, so each attribute name ends
                            // one piece and its value is the next. Example: a fragment html
                            // dir="ltr" lang="de-DE"> becomes html dir=, ltr, lang=, de-de and the
                            // closing remainder. The piece lang= sits at index 2 of 5, and the
                            // value de-de follows it. Only double-quoted values written as lang=
                            // with no spaces are recognised.
                            string[] splittedNodeValue = nodeValue.Split(new[] { '"' }, StringSplitOptions.RemoveEmptyEntries);

                            for (int index = 0; index < splittedNodeValue.Length; index++)
                            {
                                string nodeElement = splittedNodeValue[index].Trim();

                                // The bound requires at least one more piece after the value,
                                // which is normally the tag's closing remainder. An unknown
                                // culture name makes the CultureInfo constructor throw; the
                                // caller's catch turns that into a null result.
                                if (nodeElement.Equals("lang=") && (index < (splittedNodeValue.Length - 2)))
                                {
                                    string itemLanguage = splittedNodeValue[index + 1].Trim();
                                    currentWebLanguage = new System.Globalization.CultureInfo(itemLanguage);

                                    break;
                                }
                            }

                            break;
                        }
                    }
                }
            }

            return currentWebLanguage;
        }

        /// <summary>
        /// Checks if a folder has subfolders
        /// </summary>
        /// <param name="webUrl">The site or web URL</param>
        /// <param name="listId">The id of the list where the folder is located</param>
        /// <param name="folderUrl">The url to the folder</param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns true, if the folder has subfolders, otherwise false</returns>
        public bool FolderHasSubFolders(string webUrl, Guid listId, string folderUrl, SxDataServiceRequestOptions requestOptions)
        {
            using (SpClientContext clientContext = this.ConnectionManager.CreateClientContext(new SpConnectionRequest(webUrl, requestOptions.UserLanguages, requestOptions.CancellationToken, requestOptions.Preauthenticate, requestOptions.Interactive)))
            {
                return this.FolderHasSubFoldersInternal(clientContext, listId, folderUrl);
            }
        }

        /// <summary>
        /// Gets the sub folders names for the given list and folder
        /// </summary>
        /// <param name="webUrl">The site or web URL</param>
        /// <param name="listId">The id of the list, use Guid.Empty to use the default items view url</param>
        /// <param name="folderUrl">The folder url, use null to use the default items view url</param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns the sub folders names for the given list and folder url</returns>
        public IList<string> GetSubFolderNames(string webUrl, Guid listId, string folderUrl, SxDataServiceRequestOptions requestOptions)
        {
            IList<string> subFolderNames = null;

            try
            {
                using (SpClientContext clientContext = this.ConnectionManager.CreateClientContext(new SpConnectionRequest(webUrl, requestOptions.UserLanguages, requestOptions.CancellationToken, requestOptions.Preauthenticate, requestOptions.Interactive)))
                {
                    subFolderNames = GetSubFolderNames(clientContext, listId, folderUrl);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
                // Logged here and rethrown unchanged. Through the webUrl overload, the same
                // exception is also logged by the inner overload.
                throw;
            }

            return subFolderNames;
        }

        /// <summary>
        /// Gets the sub folders names for the given list and folder
        /// </summary>
        /// <param name="clientContext">The client context to the SharePoint web</param>
        /// <param name="listId">The id of the list, use Guid.Empty to use the default items view url</param>
        /// <param name="folderUrl">The folder url, use null to use the default items view url</param>
        /// <returns>Returns the sub folders names for the given list and folder url</returns>
        public IList<string> GetSubFolderNames(ClientContext clientContext, Guid listId, string folderUrl)
        {
            IList<string> subFolderNames = null;

            try
            {
                subFolderNames = GetSubFolderNamesInternal(clientContext, listId, folderUrl);
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
                throw;
            }

            return subFolderNames;
        }

        /// <summary>
        /// Internal. Gets the sub folders names for the given list and folder
        /// </summary>
        /// <param name="clientContext">The client context to the SharePoint web</param>
        /// <param name="listId">The id of the list</param>
        /// <param name="folderUrl">The folder url</param>
        /// <returns>Returns the sub folders names for the given list and folder url</returns>
        private IList<string> GetSubFolderNamesInternalX(ClientContext clientContext, Guid listId, string folderUrl)
        {
            IList<string> subFolderNames = null;

            try
            {
                Folder folder = clientContext.Web.GetFolderByServerRelativeUrl(folderUrl);
                clientContext.Load(folder);
                clientContext.ExecuteQuery();

                bool folderExists = folder.Exists;

                var listItem = folder.ListItemAllFields;
                clientContext.Load(listItem);
                clientContext.ExecuteQuery();

                var listItemFolder = listItem.Folder;
                clientContext.Load(listItemFolder);
                clientContext.ExecuteQuery();

                clientContext.ExecuteQuery();

                subFolderNames = new List<string>();
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Low);
            }

            return subFolderNames;
        }

        /// <summary>
        /// Returns a SxNavigationNodeCollection from the given web url by the given options
        /// </summary>
        /// <param name="web">The <see cref="SxWeb"/> instance</param>
        /// <param name="navigationOptions"><see cref="SxNavigationOptions"/></param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns a SxNavigationNodeCollection from the given web url by the given options</returns>
        public SxNavigationNodeCollection GetNavigation(SxWeb web, SxNavigationOptions navigationOptions, SxDataServiceRequestOptions requestOptions)
        {
            SxNavigationNodeCollection navigationNodeCollections = null;

            try
            {
                using (SpClientContext clientContext = this.ConnectionManager.CreateClientContext(new SpConnectionRequest(web.Info.Url, requestOptions.UserLanguages, requestOptions.CancellationToken, requestOptions.Preauthenticate, requestOptions.Interactive)))
                {
                    navigationNodeCollections = this.GetNavigation(clientContext, web, navigationOptions, requestOptions);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
                throw;
            }

            return navigationNodeCollections;
        }

        /// <summary>
        /// Gets the followed sites and groups
        /// </summary>
        /// <param name="webUrl">The URL of the web</param>
        /// <param name="navigationOptions"><see cref="SxNavigationOptions"/></param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns the followed sites and groups as ISPNavigationElementCollection</returns>
        public ISPNavigationElementCollection GetFollowedSitesAndGroups(string webUrl, SxNavigationOptions navigationOptions, SxDataServiceRequestOptions requestOptions)
        {
            ISPNavigationElementCollection navigationNodeCollections = null;

            try
            {
                using (SpClientContext clientContext = this.ConnectionManager.CreateClientContext(new SpConnectionRequest(webUrl, requestOptions.UserLanguages, requestOptions.CancellationToken, requestOptions.Preauthenticate, requestOptions.Interactive)))
                {
                    navigationNodeCollections = this.GetFollowedSitesAndGroupsInternal(clientContext, navigationOptions, requestOptions);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
                throw;
            }

            return navigationNodeCollections;
        }

        /// <summary>
        /// Returns a SxNavigationNodeCollection from the given web url by the given options
        /// </summary>
        /// <param name="clientContext">The client context to the SharePoint web</param>
        /// <param name="web">The <see cref="SxWeb"/> instance</param>
        /// <param name="navigationOptions"><see cref="SxNavigationOptions"/></param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns a SxNavigationNodeCollection from the given web url by the given options</returns>
        public SxNavigationNodeCollection GetNavigation(ClientContext clientContext, SxWeb web, SxNavigationOptions navigationOptions, SxDataServiceRequestOptions requestOptions)
        {
            return this.GetNavigationInternal(clientContext, web, navigationOptions, requestOptions);
        }

        /// <summary>
        /// Internal. Returns a SxNavigationNodeCollection from the given web url by the given options
        /// </summary>
        /// <param name="clientContext">Client context</param>
        /// <param name="web">The <see cref="SxWeb"/> instance</param>
        /// <param name="navigationOptions"><see cref="SxNavigationOptions"/></param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns a SxNavigationNodeCollection from the given web url by the given options</returns>
        private SxNavigationNodeCollection GetNavigationInternal(ClientContext clientContext, SxWeb web, SxNavigationOptions navigationOptions, SxDataServiceRequestOptions requestOptions)
        {
            SxNavigationNodeCollection navigationNodeCollections = null;

            try
            {
                // Personal sites and groups never use the SharxX navigation. Personal sites and
                // blank internet sites never use the Quick Launch navigation.
                bool loadSharxXNavigation = navigationOptions.LoadSharxXNavigation && !web.Info.IsPersonalSite && !web.Info.IsGroup;
                bool loadQuickLaunchNavigation = navigationOptions.LoadQuickLaunchNavigation && !web.Info.IsPersonalSite && !web.Info.IsBlankInternetSite;

                // 1. SharxX Navigation
                // 2. Quick Launch Navigation
                // 3. Site Content Navigation (Fallback)

                SxNavigationNodeCollection result = null;

                // The first source that returns a non-null collection wins. Errors in the SharxX
                // navigation are logged and turn into null there, so a missing or broken XML file
                // falls through to the next source.
                if (result == null)
                {
                    if (loadSharxXNavigation)
                    {
                        result = this.GetSharxXNavigationInternal(clientContext, web, navigationOptions, requestOptions);
                    }
                }

                if (result == null)
                {
                    if (loadQuickLaunchNavigation)
                    {
                        result = this.GetQuickLaunchNavigationInternal(clientContext, web, navigationOptions, requestOptions);
                    }
                }

                // The site contents navigation creates its collection before doing any work, so
                // this fallback always yields a collection, possibly empty. The final result is
                // therefore never null.
                if (result == null)
                {
                    // Site Contents is default
                    result = this.GetSiteContentNavigationInternal(clientContext, web, navigationOptions, requestOptions);
                }

                navigationNodeCollections = result;
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
                throw;
            }

            return navigationNodeCollections;
        }

        /// <summary>
        /// Gets the navigation nodes for the SharxX navigation XML located in /masterpage/SharxXNavigation.xml
        /// </summary>
        /// <param name="clientContext">The client context to the SharePoint web</param>
        /// <param name="web">The <see cref="SxWeb"/> instance</param>
        /// <param name="navigationOptions"><see cref="SxNavigationOptions"/></param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns a navigation nodes for the SharxX navigation XML located in /masterpage/SharxXNavigation.xml</returns>
        private SxNavigationNodeCollection GetSharxXNavigationInternal(ClientContext clientContext, SxWeb web, SxNavigationOptions navigationOptions, SxDataServiceRequestOptions requestOptions)
        {
            SxNavigationNodeCollection navigationNodeCollection = null;

            try
            {
                SxNavigationNodeCollection navigationNodes = null;

                // Download XML file for SharxX Navigation
                string downloadedSharxXNavigationXml = this.DownloadSharxXNavigationXml(web.Info.Url, requestOptions);

                if (downloadedSharxXNavigationXml != null)
                {
                    // Parse SharxX Navigation XML
                    navigationNodes = this.ParseSharxXNavigationXml(downloadedSharxXNavigationXml, web, navigationOptions, requestOptions);
                }

                // The Site Contents entry is appended only when the XML produced nodes. Its
                // children are the full site contents navigation of the web.
                if (navigationOptions.IncludeSiteContentsToQuickLaunchNavigation && navigationNodes != null)
                {
                    // Add Site content element
                    SxNavigationNode sxNavigationNode = SxNavigationNode.CreateLinkNode("Site Contents", web.Info.Url, null);
                    navigationNodes.Add(sxNavigationNode);

                    if (sxNavigationNode.Children == null)
                    {
                        sxNavigationNode.Children = new SxNavigationNodeCollection();
                    }

                    SxNavigationNodeCollection siteContentNavigationElements = this.GetSiteContentNavigationInternal(clientContext, web, navigationOptions, requestOptions);

                    foreach (SxNavigationNode siteContentNavigationNode in siteContentNavigationElements)
                    {
                        sxNavigationNode.Children.Add(siteContentNavigationNode);
                    }
                }

                navigationNodeCollection = navigationNodes;
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }

            return navigationNodeCollection;
        }

        /// <summary>
        /// Downloads XML file for SharxX Navigation
        /// </summary>
        /// <param name="webUrl">The web url to the SharePoint web</param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns the XML file for SharxX as a string</returns>
        private string DownloadSharxXNavigationXml(string webUrl, SxDataServiceRequestOptions requestOptions)
        {
            string sharxXNavigationXmlString = null;

            try
            {
                using (SpWebClient webClient = this.ConnectionManager.CreateWebClient(new SpConnectionRequest(webUrl, requestOptions.UserLanguages, requestOptions.CancellationToken, requestOptions.Preauthenticate, requestOptions.Interactive)))
                {
                    // The path is appended to webUrl, so webUrl is expected without a trailing
                    // slash. A missing file or any other download error is logged at Medium
                    // priority and null is returned.
                    byte[] data = webClient.DownloadData(webUrl + "/_catalogs/masterpage/SharxXNavigation.xml");
                    // The response is always decoded as UTF-8, whatever charset the server
                    // reports.
                    sharxXNavigationXmlString = Encoding.UTF8.GetString(data);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Medium);
            }

            return sharxXNavigationXmlString;
        }

        /// <summary>
        /// Parses the navigation nodes given from a string for the SharxX navigation XML
        /// </summary>
        /// <param name="sharxXNavigationXmlString">The SharxX navigation XMl String</param>
        /// <param name="web">The <see cref="SxWeb"/> instance</param>
        /// <param name="navigationOptions"><see cref="SxNavigationOptions"/></param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns the navigation nodes for the SharxX navigation XML</returns>
        private SxNavigationNodeCollection ParseSharxXNavigationXml(string sharxXNavigationXmlString, SxWeb web, SxNavigationOptions navigationOptions, SxDataServiceRequestOptions requestOptions)
        {
            SxNavigationNodeCollection navigationNodeCollection = null;

            try
            {
                XmlDocument sharxXNavigationXml = new XmlDocument();
                // With no resolver, the downloaded document cannot make the parser fetch external
                // DTDs or entities.
                sharxXNavigationXml.XmlResolver = null;
                sharxXNavigationXml.LoadXml(sharxXNavigationXmlString);

                // Find "Vertical" node
                XmlNode xmlRootNode = null;

                // XPath names are case-sensitive, so both spellings are tried. Only the first
                // matching element anywhere in the document is used.
                xmlRootNode = sharxXNavigationXml.SelectSingleNode("//Vertical");

                if (xmlRootNode == null)
                {
                    xmlRootNode = sharxXNavigationXml.SelectSingleNode("//vertical");
                }

                if (xmlRootNode != null)
                {
                    navigationNodeCollection = this.ParseSharxXNavigationXmlNode(xmlRootNode, web, navigationOptions, requestOptions);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }

            return navigationNodeCollection;
        }

        /// <summary>
        /// Parses the XML node to our SxNavigationNodeCollection
        /// </summary>
        /// <param name="xmlNavigationNode">The XML navigation node</param>
        /// <param name="web">The <see cref="SxWeb"/> instance</param>
        /// <param name="navigationOptions"><see cref="SxNavigationOptions"/></param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns the navigation nodes for the SharxX navigation XML</returns>
        private SxNavigationNodeCollection ParseSharxXNavigationXmlNode(XmlNode xmlNavigationNode, SxWeb web, SxNavigationOptions navigationOptions, SxDataServiceRequestOptions requestOptions)
        {
            SxNavigationNodeCollection navigationNodeCollection = null;

            if ((xmlNavigationNode != null) && (xmlNavigationNode.ChildNodes != null) && (xmlNavigationNode.ChildNodes.Count > 0))
            {
                foreach (XmlNode xmlCurrentNode in xmlNavigationNode.ChildNodes)
                {
                    if (xmlCurrentNode.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    bool visible = true;

                    string nodeType = null;
                    string nodeName = null;
                    string targetUrl = null;
                    string serverRelativeUrl = null;
                    string rootFolder = null;

                    // Visible
                    if ((xmlCurrentNode.Attributes["Visible"] != null) && (xmlCurrentNode.Attributes["Visible"].Value != null) && bool.FalseString.Equals(xmlCurrentNode.Attributes["Visible"].Value, StringComparison.OrdinalIgnoreCase))
                    {
                        visible = false;
                    }

                    // The element name selects the node kind: Web, List, Link or Placeholder,
                    // ignoring case. Elements with any other name are ignored along with their
                    // children.
                    nodeType = xmlCurrentNode.Name;

                    // Name
                    if (xmlCurrentNode.Attributes["Name"] != null)
                    {
                        nodeName = xmlCurrentNode.Attributes["Name"].Value;
                    }

                    // TargetUrl
                    if (xmlCurrentNode.Attributes["TargetUrl"] != null)
                    {
                        targetUrl = xmlCurrentNode.Attributes["TargetUrl"].Value;
                    }

                    // ServerRelativeUrl
                    if (xmlCurrentNode.Attributes["ServerRelativeUrl"] != null)
                    {
                        serverRelativeUrl = xmlCurrentNode.Attributes["ServerRelativeUrl"].Value;
                    }

                    // RootFolder
                    if (xmlCurrentNode.Attributes["RootFolder"] != null)
                    {
                        rootFolder = xmlCurrentNode.Attributes["RootFolder"].Value;

                        // A RootFolder that does not already contain the web's server relative
                        // URL, compared ignoring case, gets that URL as a prefix. Example: web
                        // /sites/a and RootFolder Shared Documents give /sites/a/Shared Documents.
                        if (!rootFolder.ToLower().Contains(web.Info.ServerRelativeUrl.ToLower()))
                        {
                            rootFolder = web.Info.ServerRelativeUrl + "/" + rootFolder;
                        }
                    }

                    if (visible)
                    {
                        SxNavigationNode navigationNode = null;

                        if (nodeType.Equals("Web", StringComparison.OrdinalIgnoreCase))
                        {
                            // Known webs are looked up first by ServerRelativeUrl and then by
                            // TargetUrl. A network request is made only when neither lookup finds
                            // the web.
                            SxWebInfo subWebInfo = web.GetSubWebOrLinkedWebInfo(serverRelativeUrl);

                            if (subWebInfo == null)
                            {
                                subWebInfo = web.GetSubWebOrLinkedWebInfo(targetUrl);
                            }

                            if (subWebInfo == null)
                            {
                                // Create a connection to get all properties
                                SxDataServiceRequestOptions tempRequestOptions = new SxDataServiceRequestOptions()
                                {
                                    CancellationToken = requestOptions.CancellationToken,
                                    Interactive = false,
                                    MaxRetryCount = 0,
                                    Preauthenticate = requestOptions.Preauthenticate,
                                    UserLanguages = requestOptions.UserLanguages
                                };

                                subWebInfo = this.GetWebInfo(targetUrl, tempRequestOptions);

                                if (subWebInfo != null)
                                {
                                    // Added to LinkedWebInfos on the web object, which keeps the
                                    // resolved info with the web.
                                    web.LinkedWebInfos.Add(subWebInfo);
                                }
                            }
                            
                            if (subWebInfo != null)
                            {
                                navigationNode = SxNavigationNode.CreateWebNode(subWebInfo.Title, subWebInfo.Url, subWebInfo.ServerRelativeUrl);
                            }
                        }
                        else if (nodeType.Equals("List", StringComparison.OrdinalIgnoreCase))
                        {
                            // List nodes need a RootFolder that matches a list known to the web.
                            // Otherwise no node is created and the element's children are skipped.
                            if (rootFolder != null)
                            {
                                var listInfo = web.GetListOrLinkedListInfo(rootFolder);

                                if (listInfo != null)
                                {
                                    // The list's own display name is used, not the Name attribute
                                    // from the XML.
                                    navigationNode = SxNavigationNode.CreateListNode(listInfo.DisplayName, web.Info.Url, rootFolder, null);
                                }
                            }
                        }
                        else if (nodeType.Equals("Link", StringComparison.OrdinalIgnoreCase) || nodeType.Equals("Placeholder", StringComparison.OrdinalIgnoreCase))
                        {
                            // Link and Placeholder both become plain link nodes built from the
                            // Name and TargetUrl attributes.
                            navigationNode = SxNavigationNode.CreateLinkNode(nodeName, targetUrl, web.Info.Url);
                        }

                        if (navigationNode != null)
                        {
                            if (navigationNodeCollection == null)
                            {
                                navigationNodeCollection = new SxNavigationNodeCollection();
                            }

                            navigationNodeCollection.Add(navigationNode);
                            // Children are parsed from the nested XML elements, so tree depth
                            // follows the XML nesting. An element that produces no node is dropped
                            // together with its whole subtree.
                            navigationNode.Children = this.ParseSharxXNavigationXmlNode(xmlCurrentNode, web, navigationOptions, requestOptions);
                        }
                    }
                }
            }

            // Null, not an empty collection, when no node was created. An XML file with no usable
            // entries therefore lets GetNavigationInternal fall back to Quick Launch, and leaf
            // nodes get null Children.
            return navigationNodeCollection;
        }

        /// <summary>
        /// Search for a navigation node in a navigation node collection
        /// </summary>
        /// <param name="navigationNodeCollection">The navigation node collection to search within</param>
        /// <param name="navigationNode">The navigation node to search for</param>
        /// <param name="resultCount">The result count</param>
        private void CheckIfExistsInNavigation(SxNavigationNodeCollection navigationNodeCollection, SxNavigationNode navigationNode, ref int resultCount)
        {
            if (navigationNodeCollection != null && navigationNode != null)
            {
                foreach (SxNavigationNode node in navigationNodeCollection)
                {
                    // Matches on type, URL and server relative URL with ordinal string equality.
                    // Every match in the whole tree is counted, so the caller must start
                    // resultCount at zero.
                    if (node.Type == navigationNode.Type && node.Url == navigationNode.Url && node.ServerRelativeUrl == navigationNode.ServerRelativeUrl)
                    {
                        resultCount++;
                    }

                    // Recurses into each node's children. A null Children collection adds nothing.
                    this.CheckIfExistsInNavigation(node.Children, navigationNode, ref resultCount);
                }
            }
        }

        /// <summary>
        /// Parses the CSOM present Quick Launch web navigation
        /// </summary>
        /// <param name="quickLaunchNavigationNodes">The Quick Launch navigation nodes</param>
        /// <param name="web">The <see cref="SxWeb"/> instance</param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns the <see cref="SxNavigationNodeCollection"/> parsed from the <see cref="NavigationNodeCollection"/></returns>
        private SxNavigationNodeCollection ParseQuickLaunchNavigation(NavigationNodeCollection quickLaunchNavigationNodes, SxWeb web, SxDataServiceRequestOptions requestOptions)
        {
            // Returns null both for null input and for an empty node collection, because the
            // collection is only created inside the loop.
            SxNavigationNodeCollection navigationNodeCollection = null;

            if (quickLaunchNavigationNodes != null)
            {
                foreach (NavigationNode quickLaunchCurrentNode in quickLaunchNavigationNodes)
                {
                    if (navigationNodeCollection == null)
                    {
                        navigationNodeCollection = new SxNavigationNodeCollection();
                    }

                    SxNavigationNode navigationNode = null;

                    string currentNodeTitle = quickLaunchCurrentNode.Title;
                    string currentNodeUrl = quickLaunchCurrentNode.Url;
                    // A null URL is treated as empty so the string checks below cannot throw.
                    if (currentNodeUrl == null)
                    {
                        currentNodeUrl = string.Empty;
                    }

                    Uri currentAbsoluteNodeUrl = new System.Uri(currentNodeUrl, UriKind.RelativeOrAbsolute);

                    // List (with RootFolder)
                    if (!currentAbsoluteNodeUrl.IsAbsoluteUri && !string.IsNullOrWhiteSpace(currentNodeUrl))
                    {
                        string currentNodeFolderUrl = SxUtility.GetFolderUrlFromViewUrl(currentNodeUrl);

                        SxListInfo currentNodeSharePointList = web.GetListOrLinkedListInfo(currentNodeFolderUrl);
                        if (currentNodeSharePointList != null)
                        {
                            navigationNode = SxNavigationNode.CreateListNode(currentNodeTitle, web.Info.Url, currentNodeSharePointList.RootFolderUrl, null);
                        }
                    }

                    // Web
                    if (navigationNode == null && !currentNodeUrl.ToLowerInvariant().Contains("_layouts") && !currentNodeUrl.ToLowerInvariant().Contains("/forms/") && !currentNodeUrl.ToLowerInvariant().Contains("go.microsoft.com/fwlink") && !web.Info.ServerRelativeUrl.Equals(currentNodeUrl, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(currentNodeUrl))
                    {
                        string calculatedCurrentNodeUrl = currentNodeUrl;

                        // A relative URL is resolved against the web URL only for the request. The
                        // lookup below still uses the raw URL.
                        if (!currentAbsoluteNodeUrl.IsAbsoluteUri)
                        {
                            calculatedCurrentNodeUrl = new Uri(new Uri(web.Info.Url), currentNodeUrl).AbsoluteUri;
                        }

                        SxWebInfo currentNodeSubWebInfo = web.GetSubWebOrLinkedWebInfo(currentNodeUrl);
                        if (currentNodeSubWebInfo == null)
                        {
                            // Unlike the XML path, this uses the caller's request options
                            // unchanged, including their interactive and retry settings.
                            currentNodeSubWebInfo = this.GetWebInfo(calculatedCurrentNodeUrl, requestOptions);

                            if (currentNodeSubWebInfo != null)
                            {
                                web.LinkedWebInfos.Add(currentNodeSubWebInfo);
                            }
                        }

                        if (currentNodeSubWebInfo != null)
                        {
                            if (currentAbsoluteNodeUrl.IsAbsoluteUri)
                            {
                                navigationNode = SxNavigationNode.CreateWebNode(currentNodeTitle, currentNodeSubWebInfo.Url, currentNodeSubWebInfo.ServerRelativeUrl);
                            }
                            else
                            {
                                navigationNode = SxNavigationNode.CreateWebNode(currentNodeTitle, new System.Uri(new System.Uri(web.Info.Url), currentNodeSubWebInfo.ServerRelativeUrl).AbsoluteUri, currentNodeSubWebInfo.ServerRelativeUrl);
                            }
                        }
                    }

                    // Link
                    if (navigationNode == null)
                    {
                        if (currentAbsoluteNodeUrl.IsAbsoluteUri)
                        {
                            navigationNode = SxNavigationNode.CreateLinkNode(quickLaunchCurrentNode.Title, currentNodeUrl, web.Info.Url);
                        }
                        else
                        {
                            navigationNode = SxNavigationNode.CreateLinkNode(quickLaunchCurrentNode.Title, new Uri(new Uri(web.Info.Url), currentNodeUrl).AbsoluteUri, web.Info.Url);
                        }
                    }

                    if (navigationNode != null)
                    {
                        navigationNodeCollection.Add(navigationNode);

                        if (quickLaunchCurrentNode.Children != null)
                        {
                            // Enumerates the CSOM child collection, so the caller's query must
                            // have loaded the children. CSOM throws when an unloaded collection is
                            // enumerated.
                            navigationNode.Children = this.ParseQuickLaunchNavigation(quickLaunchCurrentNode.Children, web, requestOptions);
                        }
                    }
                }
            }

            return navigationNodeCollection;
        }

        /// <summary>
        /// Gets the Site Content navigation (Default)
        /// </summary>
        /// <param name="clientContext">The client context</param>
        /// <param name="web">The <see cref="SxWeb"/> instance</param>
        /// <param name="navigationOptions"><see cref="SxNavigationOptions"/></param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns the Site Content navigation (Default)</returns>
        private SxNavigationNodeCollection GetSiteContentNavigationInternal(ClientContext clientContext, SxWeb web, SxNavigationOptions navigationOptions, SxDataServiceRequestOptions requestOptions)
        {
            SxNavigationNodeCollection navigationNodeCollection = null;

            try
            {
                // Navigation
                navigationNodeCollection = new SxNavigationNodeCollection();

                SxNavigationNode listsNavigationParentNode = null;
                // Without grouping, lists and subwebs go straight into the root collection. With
                // grouping, they go under two parent nodes, and each parent is added only if it
                // got children.
                SxNavigationNodeCollection listsNavigationChildNodes = navigationNodeCollection;

                SxNavigationNode subWebsNavigationParentNode = null;
                SxNavigationNodeCollection subSitesNavigationChildNodes = navigationNodeCollection;

                if (navigationOptions.GroupNavigationElements)
                {
                    listsNavigationParentNode = SxNavigationNode.CreateLinkNode("Lists, Libraries and other Apps", web.Info.Url, null);
                    listsNavigationParentNode.Children = new SxNavigationNodeCollection();
                    listsNavigationChildNodes = listsNavigationParentNode.Children;

                    subWebsNavigationParentNode = SxNavigationNode.CreateLinkNode("Subsites", web.Info.Url, null);
                    subWebsNavigationParentNode.Children = new SxNavigationNodeCollection();
                    subSitesNavigationChildNodes = subWebsNavigationParentNode.Children;
                }

                if (web.ListInfos != null && web.ListInfos.Count > 0)
                {
                    foreach (SxListInfo list in web.ListInfos)
                    {
                        // Hidden lists are left out of the navigation.
                        if (!list.Hidden)
                        {
                            listsNavigationChildNodes.Add(SxNavigationNode.CreateListNode(list.DisplayName, web.Info.Url, list.RootFolderUrl, null));
                        }
                    }
                }

                if (listsNavigationParentNode != null && listsNavigationParentNode.Children != null && listsNavigationParentNode.Children.Count > 0)
                {
                    // Order of the result is the list group first, then the subsites group, then
                    // the personal site entries.
                    navigationNodeCollection.Add(listsNavigationParentNode);
                }

                if (web.WebInfos != null && web.WebInfos.Count > 0)
                {
                    foreach (SxWebInfo webInfo in web.WebInfos)
                    {
                        subSitesNavigationChildNodes.Add(SxNavigationNode.CreateWebNode(webInfo.Title, webInfo.Url, null));
                    }
                }

                if (subWebsNavigationParentNode != null)
                {
                    if (subWebsNavigationParentNode.Children != null && subWebsNavigationParentNode.Children.Count > 0)
                    {
                        navigationNodeCollection.Add(subWebsNavigationParentNode);
                    }
                }

                // Personal sites get Recent Documents and Followed entries, added when either
                // following option is set. ClientType marks them so they can be told apart from
                // plain links.
                if (web.Info.IsPersonalSite)
                {
                    // Find and Follow "Sites and Groups"
                    if (navigationOptions.LoadFollowingGroups || navigationOptions.LoadFollowingSites)
                    {
                        string recentDocumentsUrl = web.Info.Url + "/_layouts/15/RecentDocuments.aspx";
                        SxNavigationNode groupNavigationNode = SxNavigationNode.CreateLinkNode("Recent Documents", recentDocumentsUrl, web.Info.Url);
                        groupNavigationNode.ClientType = SPNavigationElement.ClientTypes.RecentDocuments;
                        navigationNodeCollection.Add(groupNavigationNode);

                        string followedSitesAndGroupsUrl = web.Info.Url + "/Social/SitesDocuments.aspx";
                        SxNavigationNode siteNavigationNode = SxNavigationNode.CreateLinkNode("Followed", followedSitesAndGroupsUrl, web.Info.Url);
                        siteNavigationNode.ClientType = SPNavigationElement.ClientTypes.Followed;
                        navigationNodeCollection.Add(siteNavigationNode);
                    }
                }
            }
            catch (Exception ex)
            {
                // An error is logged and the collection built so far is returned.
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }

            return navigationNodeCollection;
        }

        /// <summary>
        /// Internal. Gets the followed sites and groups
        /// </summary>
        /// <param name="clientContext">The client context to the SharePoint web</param>
        /// <param name="navigationOptions"><see cref="SxNavigationOptions"/></param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns the followed sites and groups</returns>
        public SPNavigationElementCollection GetFollowedSitesAndGroupsInternal(ClientContext clientContext, SxNavigationOptions navigationOptions, SxDataServiceRequestOptions requestOptions)
        {
            // Created up front, so the method never returns null. On error, the elements added so
            // far are returned.
            SPNavigationElementCollection navigationElements = new SPNavigationElementCollection();

            try
            {
                if (navigationOptions.LoadFollowingGroups || navigationOptions.LoadFollowingSites)
                {
                    Microsoft.SharePoint.Client.Social.SocialFollowingManager followedDocumentsManager = new Microsoft.SharePoint.Client.Social.SocialFollowingManager(clientContext);

                    // Fetch what current user is following
                    Microsoft.SharePoint.Client.Social.SocialActorTypes socialActorTypes = Microsoft.SharePoint.Client.Social.SocialActorTypes.Sites;

                    if (navigationOptions.LoadFollowingGroups)
                    {
                        socialActorTypes = socialActorTypes | Microsoft.SharePoint.Client.Social.SocialActorTypes.IncludeGroupsSites;
                    }

                    var followedSites = followedDocumentsManager.GetFollowed(socialActorTypes);
                    clientContext.ExecuteQuery();

                    foreach (var item in followedSites.Value)
                    {
                        // Only site actors become navigation elements. Documents, people and tags
                        // among the followed items are skipped.
                        if (item.ActorType == Microsoft.SharePoint.Client.Social.SocialActorType.Site)
                        {
                            string itemName = item.Name;
                            // An item URI that is not absolute makes the Uri constructor throw.
                            // The outer catch then stops processing the remaining items.
                            string itemUrl = new Uri(item.Uri).AbsoluteUri;

                            if (!string.IsNullOrWhiteSpace(itemName) && !string.IsNullOrWhiteSpace(itemUrl))
                            {
                                // Each followed site costs a probe and a CSOM request. Sites that
                                // cannot be reached are silently left out.
                                var currentFollowedSite = this.GetWebInfo(itemUrl, requestOptions);

                                if (currentFollowedSite != null)
                                {
                                    var spNavigationElement = new SPNavigationElement();
                                    spNavigationElement.Type = SPNavigationElementType.Web;
                                    spNavigationElement.InternalName = currentFollowedSite.Id.ToString();
                                    spNavigationElement.DisplayName = itemName;
                                    spNavigationElement.BaseTemplate = currentFollowedSite.WebTemplate;
                                    spNavigationElement.Url = currentFollowedSite.Url;
                                    spNavigationElement.WebServiceContract = new WebServiceContract(currentFollowedSite.Url);

                                    navigationElements.Add(spNavigationElement);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }

            return navigationElements;
        }

        /// <summary>
        /// Gets the information of all lists for the current user
        /// </summary>
        /// <param name="webUrl">The site or web URL</param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns the information of all lists for the current user</returns>
        public SxListInfoCollection GetListInfos(string webUrl, SxDataServiceRequestOptions requestOptions)
        {
            using (SpClientContext clientContext = this.ConnectionManager.CreateClientContext(new SpConnectionRequest(webUrl, requestOptions.UserLanguages, requestOptions.CancellationToken, requestOptions.Preauthenticate, requestOptions.Interactive)))
            {
                return this.GetListInfosInternal(clientContext, requestOptions);
            }
        }

        /// <summary>
        /// Gets the information of a list
        /// </summary>
        /// <param name="webUrl">The site or web URL</param>
        /// <param name="listId">The id of the list</param>
        /// <param name="includeDefaultView">If true, the default view will be included</param>
        /// <param name="includeViews">If true, the views will be included</param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns the information of a list for the current user</returns>
        public SxList GetList(string webUrl, Guid listId, bool includeDefaultView, bool includeViews, SxDataServiceRequestOptions requestOptions)
        {
            using (SpClientContext clientContext = this.ConnectionManager.CreateClientContext(new SpConnectionRequest(webUrl, requestOptions.UserLanguages, requestOptions.CancellationToken, requestOptions.Preauthenticate, requestOptions.Interactive)))
            {
                return this.GetList(clientContext, listId, includeDefaultView, includeViews, requestOptions);
            }
        }

        /// <summary>
        /// Gets the field informations of a list with the id {listId}
        /// </summary>
        /// <param name="webUrl">The site or web URL</param>
        /// <param name="listId">The id of the list</param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns the field information of a list with the id</returns>
        public SxFieldCollection GetListFields(string webUrl, Guid listId, SxDataServiceRequestOptions requestOptions)
        {
            using (SpClientContext clientContext = this.ConnectionManager.CreateClientContext(new SpConnectionRequest(webUrl, requestOptions.UserLanguages, requestOptions.CancellationToken, requestOptions.Preauthenticate, requestOptions.Interactive)))
            {
                return this.GetListFieldsInternal(clientContext, listId, requestOptions);
            }
        }

        /// <summary>
        /// Gets the item information of a list with the id {listId}
        /// </summary>
        /// <param name="webUrl">The site or web URL</param>
        /// <param name="listId">The id of the list</param>
        /// <param name="camlQuery">The CAML query definition</param>
        /// <param name="fields">The field informations of the list</param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns the item information of a list with the id</returns>
        public SxItemCollection GetListItems(string webUrl, Guid listId, SxCamlQuery camlQuery, SxFieldCollection fields, SxDataServiceRequestOptions requestOptions)
        {
            using (SpClientContext clientContext = this.ConnectionManager.CreateClientContext(new SpConnectionRequest(webUrl, requestOptions.UserLanguages, requestOptions.CancellationToken, requestOptions.Preauthenticate, requestOptions.Interactive)))
            {
                return this.GetListItemsInternal(clientContext, listId, camlQuery, fields, requestOptions);
            }
        }

        /// <summary>
        /// Checks a permission for the current user in a given list
        /// </summary>
        /// <param name="webUrl">The site or web URL</param>
        /// <param name="listId">The id of the list</param>
        /// <param name="permissionsKind">The permission kind to check</param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns true when the current user has a permission in a given list</returns>
        public bool CheckListPermissions(string webUrl, Guid listId, DALTETEC.GARSALIX.SharePoint.Client.PermissionKind permissionsKind, SxDataServiceRequestOptions requestOptions)
        {
            using (SpClientContext clientContext = this.ConnectionManager.CreateClientContext(new SpConnectionRequest(webUrl, requestOptions.UserLanguages, requestOptions.CancellationToken, requestOptions.Preauthenticate, requestOptions.Interactive)))
            {
                return this.CheckListPermissionsInternal(clientContext, listId, permissionsKind, requestOptions);
            }
        }

        /// <summary>
        /// Extends a given library to a mail library
        /// </summary>
        /// <param name="webUrl">The site or web URL</param>
        /// <param name="listId">The id of the list</param>
        /// <param name="fieldMappingsXml">The fieldMappings Xml for extending a library to a mail library</param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns true, if the library has been extended to a mail library</returns>
        public bool ExtendToMailLibrary(string webUrl, Guid listId, XmlDocument fieldMappingsXml, SxDataServiceRequestOptions requestOptions)
        {
            using (SpClientContext clientContext = this.ConnectionManager.CreateClientContext(new SpConnectionRequest(webUrl, requestOptions.UserLanguages, requestOptions.CancellationToken, requestOptions.Preauthenticate, requestOptions.Interactive)))
            {
                return this.ExtendToMailLibraryInternal(clientContext, listId, fieldMappingsXml, requestOptions);
            }
        }

        /// <summary>
        /// Gets the document preview url for a given document
        /// </summary>
        /// <param name="webUrl">The site or web URL</param>
        /// <param name="listId">The id of the list</param>
        /// <param name="itemId">The item id</param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns the document preview url currently only for the Office Web Apps Server</returns>
        public string GetDocumentPreviewUrl(string webUrl, Guid listId, string itemId, SxDataServiceRequestOptions requestOptions)
        {
            using (SpClientContext clientContext = this.ConnectionManager.CreateClientContext(new SpConnectionRequest(webUrl, requestOptions.UserLanguages, requestOptions.CancellationToken, requestOptions.Preauthenticate, requestOptions.Interactive)))
            {
                return this.GetDocumentPreviewUrlInternal(clientContext, webUrl, listId, itemId);
            }
        }

        /// <summary>
        /// Internal. Gets the information of all lists for the current user
        /// </summary>
        /// <param name="clientContext">The client context to the SharePoint web</param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns the information of all lists for the current user</returns>
        private SxListInfoCollection GetListInfosInternal(ClientContext clientContext, SxDataServiceRequestOptions requestOptions)
        {
            Web spWeb = clientContext.Web;
            ListCollection spListCollection = spWeb.Lists;

            // The first attempt includes the fields, which mail library detection needs. If the
            // query fails, for example with access denied on a list, the collection is loaded
            // again without fields and that second query is allowed to throw.
            this.LoadSxListInfoCollectionPropertiesToContext(clientContext, spListCollection, true);

            try
            {
                clientContext.ExecuteQuery();
            }
            catch
            {
                // Try without fields property, because the current user has not enough permissions on the list (AccessDenied).
                this.LoadSxListInfoCollectionPropertiesToContext(clientContext, spListCollection, false);

                clientContext.ExecuteQuery();

            }

            return this.CreateSxListInfoCollectionFromListCollection(clientContext, spListCollection);
        }

        /// <summary>
        /// Internal. Checks a permission in a given list
        /// </summary>
        /// <param name="clientContext">The client context to the SharePoint web</param>
        /// <param name="listId">The id of the list</param>
        /// <param name="permissionKind">The permission to check</param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns true, when the permission is available in the given list</returns>
        private bool CheckListPermissionsInternal(ClientContext clientContext, Guid listId, DALTETEC.GARSALIX.SharePoint.Client.PermissionKind permissionKind, SxDataServiceRequestOptions requestOptions)
        {
            Web spWeb = clientContext.Web;
            List spLocationList = spWeb.Lists.GetById(listId);

            clientContext.Load(spLocationList, l => l.EffectiveBasePermissions);
            clientContext.ExecuteQuery();

            // The cast relies on the project's PermissionKind having the same numeric values as
            // the CSOM PermissionKind. A list id that does not exist makes the ExecuteQuery above
            // throw, and the exception is not caught here.
            return spLocationList.EffectiveBasePermissions.Has((Microsoft.SharePoint.Client.PermissionKind)permissionKind);
        }

        /// <summary>
        /// Converts the fieldMappingXml to the corresponding values
        /// </summary>
        /// <param name="fieldMappingXml">The fieldMappingXml node</param>
        /// <param name="generate">The generate definition flag</param>
        /// <param name="addToDefaultView">The addToDefaultView definition flag</param>
        /// <param name="schemaXml">The schema xml</param>
        /// <param name="title">The title</param>
        private void ConvertFieldMappingXml(XmlNode fieldMappingXml, out bool generate, out bool addToDefaultView, out string schemaXml, out string title)
        {
            generate = false;
            addToDefaultView = false;
            schemaXml = null;
            title = null;

            if (fieldMappingXml != null && fieldMappingXml.Attributes != null)
            {
                XmlAttribute generateAttribute = fieldMappingXml.Attributes["Generate"];

                if (generateAttribute != null)
                {
                    generate = bool.TrueString.Equals(generateAttribute.Value, StringComparison.OrdinalIgnoreCase);
                    // The Generate attribute is removed from the node so it does not appear in
                    // schemaXml. The node passed in is changed, so a second call on the same node
                    // reads no Generate flag.
                    fieldMappingXml.Attributes.Remove(generateAttribute);
                }

                XmlAttribute addToDefaultViewAttribute = fieldMappingXml.Attributes["AddToDefaultView"];

                if (addToDefaultViewAttribute != null)
                {
                    addToDefaultView = bool.TrueString.Equals(addToDefaultViewAttribute.Value, StringComparison.OrdinalIgnoreCase);
                    fieldMappingXml.Attributes.Remove(addToDefaultViewAttribute);
                }

                XmlAttribute displayNameAttribute = fieldMappingXml.Attributes["DisplayName"];

                if (displayNameAttribute != null)
                {
                    title = displayNameAttribute.Value;
                }

                XmlAttribute nameAttribut = fieldMappingXml.Attributes["Name"];

                if (nameAttribut != null && displayNameAttribute != null)
                {
                    // DisplayName in the schema is overwritten with the Name value, while title
                    // keeps the original display name. Example: Field Name="EmailFrom"
                    // DisplayName="From" Generate="TRUE" gives generate true, title From, and a
                    // schema with DisplayName="EmailFrom" and no Generate attribute.
                    displayNameAttribute.Value = nameAttribut.Value;

                    // Name is used as the title only when a DisplayName attribute exists but is
                    // blank. Without a DisplayName attribute, title stays null.
                    if (string.IsNullOrWhiteSpace(title))
                    {
                        title = nameAttribut.Value;
                    }
                }

                schemaXml = fieldMappingXml.OuterXml;
            }
        }

        /// <summary>
        /// Internal. Gets the document preview url for a given document
        /// </summary>
        /// <param name="clientContext">The client context to the SharePoint web</param>
        /// <param name="webUrl">The site or web URL</param>
        /// <param name="listId">The id of the list</param>
        /// <param name="itemId">The item id</param>
        /// <returns>Returns the document preview url currently only for the Office Web Apps Server</returns>
        public string GetDocumentPreviewUrlInternal(ClientContext clientContext, string webUrl, Guid listId, string itemId)
        {
            string previewUrl = null;

            try
            {
                Web spWeb = clientContext.Web;
                List spList = spWeb.Lists.GetById(listId);
                ListItem spListItem = spList.GetItemById(itemId);
                // Asks for the Office Web Apps interactive preview frame. Errors, including a
                // missing list or item, are logged and give a null URL.
                ClientResult<string> wopiFrameUrlResult = spListItem.GetWOPIFrameUrl(SPWOPIFrameAction.InteractivePreview);

                clientContext.ExecuteQuery();

                if (wopiFrameUrlResult != null)
                {
                    previewUrl = wopiFrameUrlResult.Value;
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }

            return previewUrl;
        }

        /// <summary>
        /// Set only in the constructor.
        /// </summary>
        public SpConnectionManager ConnectionManager { get; private set; }

        #region Internal Helper Methods and Properties

        /// <summary>
        /// Loads the properties of a user to a given list collection
        /// </summary>
        /// <param name="clientContext">The connection's client context</param>
        /// <param name="spUser">The spUser instance to load properties to</param>
        private void LoadSxUserInfoPropertiesToContext(ClientContext clientContext, User spUser)
        {
            // Only LoginName is loaded, which is the only property CreateSxUserInfoFromSpUser
            // reads.
            if (!spUser.IsPropertyAvailableOrInstantiated(user => user.LoginName))
            {
                clientContext.Load(
                                spUser,
                                user => user.LoginName);
            }
        }

        /// <summary>
        /// Creates a <see cref="SxUserInfo"/> instance from a given <see cref="User"/> instance
        /// </summary>
        /// <param name="clientContext">Client context</param>
        /// <param name="spUser">The spUser to convert</param>
        /// <returns>Returns a <see cref="SxUserInfo"/> instance from a given <see cref="User"/> instance</returns>
        private SxUserInfo CreateSxUserInfoFromSpUser(ClientContext clientContext, User spUser)
        {
            SxUserInfo userInfo = new SxUserInfo()
            {
                LoginName = spUser.LoginName
            };

            return userInfo;
        }

        /// <summary>
        /// Loads the properties of a web to a given Client Context
        /// </summary>
        /// <param name="clientContext">The connection's client context</param>
        /// <param name="spWeb">The spWeb instance to load properties to</param>
        private void LoadSxWebInfoPropertiesToContext(ClientContext clientContext, Web spWeb)
        {
            // Reading the version may run a query of its own before the loads below are queued.
            // The version decides whether WebTemplate may be requested.
            Version serverVersion = this.GetServerVersionInternal(clientContext);

            clientContext.Load(
                spWeb,
                web => web.Id);

            clientContext.Load(
                spWeb,
                web => web.ServerRelativeUrl);

            clientContext.Load(
                spWeb,
                web => web.Title);

            clientContext.Load(
                spWeb,
                web => web.QuickLaunchEnabled);

            // WebTemplate is requested only on servers with a major version above 14. Otherwise
            // CreateSxWebInfoFromSpWeb falls back to its default template name.
            if (serverVersion.Major > 14)
            {
                clientContext.Load(
                    spWeb,
                    web => web.WebTemplate);
            }
        }

        /// <summary>
        /// Creates a <see cref="SxWebInfo"/> instance from a given <see cref="Web"/> instance
        /// </summary>
        /// <param name="clientContext">Client context</param>
        /// <param name="spWeb">The spWeb to convert</param>
        /// <param name="spWebUrl">The web url</param>
        /// <returns>Returns a <see cref="SxWebInfo"/> instance from a given <see cref="Web"/> instance</returns>
        public SxWebInfo CreateSxWebInfoFromSpWeb(ClientContext clientContext, Web spWeb, string spWebUrl)
        {
            // Used when WebTemplate was not loaded, which happens on servers where it is not
            // requested. Id, ServerRelativeUrl and Title must already be loaded, or CSOM throws on
            // access.
            string webTemplate = "STS";

            if (spWeb.IsPropertyAvailableOrInstantiated(web => web.WebTemplate))
            {
                webTemplate = spWeb.WebTemplate;
            }

            var webInfo = new SxWebInfo()
            {
                Id = spWeb.Id,
                ServerRelativeUrl = spWeb.ServerRelativeUrl,
                Title = spWeb.Title,
                Url = spWebUrl,
                WebTemplate = webTemplate
            };

            return webInfo;
        }

        /// <summary>
        /// Creates a collection of <see cref="SxWebInfo"/> instances from a given <see cref="WebCollection"/> instance
        /// </summary>
        /// <param name="clientContext">Client context</param>
        /// <param name="spWebCollection">The spWebCollection to convert</param>
        /// <returns>Returns a collection of <see cref="SxWebInfo"/> instances from a given <see cref="WebCollection"/> instance</returns>
        public SxWebInfoCollection CreateSxWebInfoCollectionFromSpWebCollection(ClientContext clientContext, WebCollection spWebCollection)
        {
            SxWebInfoCollection webInfoCollection = new SxWebInfoCollection();

            foreach (Web spWeb in spWebCollection)
            {
                string spWebUrl = new Uri(new Uri(clientContext.Url), spWeb.ServerRelativeUrl).AbsoluteUri;
                webInfoCollection.Add(this.CreateSxWebInfoFromSpWeb(clientContext, spWeb, spWebUrl));
            }

            return webInfoCollection;
        }

        /// <summary>
        /// Loads the properties of a spList instance to an existing client context
        /// </summary>
        /// <param name="clientContext">The connection's client context</param>
        /// <param name="spList">The spList to load properties to</param>
        private void LoadSxListInfoPropertiesToContext(ClientContext clientContext, List spList)
        {
        }

        /// <summary>
        /// Converts a Sharepoint list to Sharpoint list info
        /// </summary>
        /// <param name="clientContext">Client context</param>
        /// <param name="spList">The spList to convert</param>
        /// <returns>Returns a <see cref="SxListInfo"/> instance from a <see cref="List"/> instance</returns>
        private SxListInfo CreateSxListInfoFromSpList(ClientContext clientContext, List spList)
        {
            // The root folder URL is derived from the default view URL. CurrentFolderUrl starts
            // equal to it.
            string rootFolderUrl = SxUtility.GetFolderUrlFromViewUrl(spList.DefaultViewUrl);

            SxListInfo listInfo = new SxListInfo()
            {
                Id = spList.Id,
                BaseTemplate = spList.BaseTemplate.ToString(),
                BaseType = spList.BaseType.ToString(),
                CurrentFolderUrl = rootFolderUrl,
                DisplayName = spList.Title,
                Hidden = spList.Hidden,
                InternalName = spList.Id.ToString(),
                RootFolderUrl = rootFolderUrl
            };

            // A list counts as a mail library only if Fields was loaded and its first field's
            // internal name starts with EmailFrom. This depends on field order. When the list
            // collection had to be loaded without fields, IsMailLibrary is never set here.
            if (spList.IsPropertyAvailableOrInstantiated(list => list.Fields) && spList.Fields.Count > 0 && spList.Fields[0].InternalName.StartsWith("EmailFrom", StringComparison.OrdinalIgnoreCase))
            {
                listInfo.IsMailLibrary = true;
            }

            return listInfo;
        }

        /// <summary>
        /// Creates a collection of <see cref="SxListInfo"/> instances from a given <see cref="ListCollection"/> instance
        /// </summary>
        /// <param name="clientContext">Client context</param>
        /// <param name="spListCollection">The spListCollection to convert</param>
        /// <returns>Returns a collection of <see cref="SxListInfo"/> instances from a given <see cref="ListCollection"/> instance</returns>
        public SxListInfoCollection CreateSxListInfoCollectionFromListCollection(ClientContext clientContext, ListCollection spListCollection)
        {
            SxListInfoCollection listInfoCollection = new SxListInfoCollection();

            foreach (List spList in spListCollection)
            {
                listInfoCollection.Add(this.CreateSxListInfoFromSpList(clientContext, spList));
            }

            return listInfoCollection;
        }

        #endregion

        #region Users & Permissions

        /// <summary>
        /// Gets the current user info for the current user
        /// </summary>
        /// <param name="webUrl">The site or web URL</param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns the current user info for the current user</returns>
        public SxUserInfo GetCurrentUserInfo(string webUrl, SxDataServiceRequestOptions requestOptions)
        {
            SxUserInfo userInfo = null;

            try
            {
                using (SpClientContext clientContext = this.ConnectionManager.CreateClientContext(new SpConnectionRequest(webUrl, requestOptions.UserLanguages, requestOptions.CancellationToken, requestOptions.Preauthenticate, requestOptions.Interactive)))
                {
                    userInfo = this.GetCurrentUserInfoInternal(clientContext, requestOptions);
                }
            }
            catch (Exception)
            {
            }

            return userInfo;
        }

        /// <summary>
        /// Gets the current user info for the current user
        /// </summary>
        /// <param name="clientContext">The client context to the SharePoint web</param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns the current user info for the current user</returns>
        public SxUserInfo GetCurrentUserInfo(ClientContext clientContext, SxDataServiceRequestOptions requestOptions)
        {
            return this.GetCurrentUserInfoInternal(clientContext, requestOptions);
        }

        /// <summary>
        /// Internal. Gets the current user info for the current user
        /// </summary>
        /// <param name="clientContext">The client context to the SharePoint web</param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns the current user info for the current user</returns>
        public SxUserInfo GetCurrentUserInfoInternal(ClientContext clientContext, SxDataServiceRequestOptions requestOptions)
        {
            Web spWeb = clientContext.Web;
            User spUser = spWeb.CurrentUser;

            // The LoginName load and its round trip are skipped when the property is already
            // loaded.
            if (!spUser.IsPropertyAvailableOrInstantiated(user => user.LoginName))
            {
                this.LoadSxUserInfoPropertiesToContext(clientContext, spUser);
                clientContext.ExecuteQuery();
            }

            return this.CreateSxUserInfoFromSpUser(clientContext, spUser);
        }

        #endregion

        #region SxWeb and SxWebInfo

        /// <summary>
        /// Syncs a given web
        /// </summary>
        /// <param name="webUrl">The site or web URL</param>
        /// <param name="webId">The Guid of the web</param>
        /// <param name="navigationOptions"><see cref="SxNavigationOptions"/></param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns a <see cref="SxWeb"/> instance</returns>
        public SxWeb SyncWeb(string webUrl, Guid webId, SxNavigationOptions navigationOptions, SxDataServiceRequestOptions requestOptions)
        {
            return null;
        }

        /// <summary>
        /// Returns a <see cref="SxWeb"/> instance for the given web Url
        /// </summary>
        /// <param name="webUrl">The site or web URL</param>
        /// <param name="navigationOptions"><see cref="SxNavigationOptions"/></param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns a <see cref="SxWeb"/> instance for the given web Url</returns>
        public SxWeb GetWeb(string webUrl, SxNavigationOptions navigationOptions, SxDataServiceRequestOptions requestOptions)
        {
            using (SpClientContext clientContext = this.ConnectionManager.CreateClientContext(new SpConnectionRequest(webUrl, requestOptions.UserLanguages, requestOptions.CancellationToken, requestOptions.Preauthenticate, requestOptions.Interactive)))
            {
                return this.GetWebInternal(clientContext, navigationOptions, requestOptions);
            }
        }

        /// <summary>
        /// Returns a <see cref="SxWeb"/> instance for the given ClientContext
        /// </summary>
        /// <param name="clientContext">The client context to the SharePoint web</param>
        /// <param name="navigationOptions"><see cref="SxNavigationOptions"/></param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns a <see cref="SxWeb"/> instance for the given ClientContext</returns>
        public SxWeb GetWeb(ClientContext clientContext, SxNavigationOptions navigationOptions, SxDataServiceRequestOptions requestOptions)
        {
            return this.GetWebInternal(clientContext, navigationOptions, requestOptions);
        }

        /// <summary>
        /// Gets the web id
        /// </summary>
        /// <param name="clientContext">Client context</param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns the web id</returns>
        public Guid GetWebId(ClientContext clientContext, SxDataServiceRequestOptions requestOptions)
        {
            Web spWeb = clientContext.Web;

            if (!spWeb.IsPropertyAvailableOrInstantiated(w => w.Id))
            {
                clientContext.Load(spWeb, w => w.Id);
                clientContext.ExecuteQuery();
            }

            return spWeb.Id;
        }

        /// <summary>
        /// Returns true, when a web is a Microsoft SharePoint web
        /// </summary>
        /// <param name="webServiceContract">The web service contract</param>
        /// <param name="webUrl">The site or web URL</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>Returns true, when a web is a Microsoft SharePoint web</returns>
        public bool IsSharePointWeb(IWebServiceContract webServiceContract, string webUrl, CancellationToken cancellationToken)
        {
            bool result = false;

            try
            {
                System.Net.WebRequest webRequest = ServiceLocator.Current.GetInstance<IWebServiceLocator>().GetWebRequest(webServiceContract, webUrl, cancellationToken, false, false);

                // An OPTIONS request reads only the response headers, without downloading a page.
                webRequest.Method = "OPTIONS";
                System.Net.WebResponse webResponse = null;

                try
                {
                    webResponse = webRequest.GetResponse();
                }
                catch (System.Net.WebException webException)
                {
                    // Error responses such as 401 still carry headers, so the response attached to
                    // the WebException is examined too. Timeouts and name resolution failures have
                    // no response and give false.
                    webResponse = webException.Response;
                }

                try
                {
                    if (webResponse != null)
                    {
                        foreach (string headerKey in webResponse.Headers.AllKeys)
                        {
                            // The web counts as SharePoint when any header name contains
                            // SharePoint, ignoring case. Header values are not examined.
                            if (headerKey.IndexOf("SharePoint", StringComparison.OrdinalIgnoreCase) > -1)
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
                }
                finally
                {
                    if (webResponse != null)
                    {
                        // The response is closed in all cases so the underlying connection is
                        // released.
                        webResponse.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }

            return result;
        }

        /// <summary>
        /// Gets the <see cref="SxWebInfo"/> for a given web URL
        /// </summary>
        /// <param name="webUrl">The site or web URL</param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns the <see cref="SxWebInfo"/> for a given web URL</returns>
        public SxWebInfo GetWebInfo(string webUrl, SxDataServiceRequestOptions requestOptions)
        {
            SxWebInfo webInfo = null;

            try
            {
                // The probe runs before any client context is created, so URLs that are not
                // SharePoint return null without a CSOM request. All errors are swallowed and also
                // give null.
                bool isSharePointWeb = this.IsSharePointWeb(new WebServiceContract(webUrl), webUrl, requestOptions.CancellationToken);

                if (isSharePointWeb)
                {
                    using (SpClientContext clientContext = this.ConnectionManager.CreateClientContext(new SpConnectionRequest(webUrl, requestOptions.UserLanguages, requestOptions.CancellationToken, requestOptions.Preauthenticate, requestOptions.Interactive)))
                    {
                        webInfo = this.GetWebInfo(clientContext, requestOptions);
                    }
                }
            }
            catch (Exception)
            {
            }

            return webInfo;
        }

        /// <summary>
        /// Gets the <see cref="SxWebInfo"/> for a given client context
        /// </summary>
        /// <param name="clientContext">Client context</param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns the <see cref="SxWebInfo"/> for a given web URL</returns>
        public SxWebInfo GetWebInfo(ClientContext clientContext, SxDataServiceRequestOptions requestOptions)
        {
            return this.GetWebInfoInternal(clientContext, requestOptions);
        }

        /// <summary>
        /// Gets the web and user info for a given web URL
        /// </summary>
        /// <param name="webUrl">The site or web URL</param>
        /// <param name="requestOptions">The request options</param>
        /// <param name="webInfo">The <see cref="SxWebInfo"/> instance</param>
        /// <param name="userInfo">The <see cref="SxUserInfo"/> instance</param>
        public void GetWebAndUserInfo(string webUrl, SxDataServiceRequestOptions requestOptions, out SxWebInfo webInfo, out SxUserInfo userInfo)
        {
            webInfo = null;
            userInfo = null;

            try
            {
                using (SpClientContext clientContext = this.ConnectionManager.CreateClientContext(new SpConnectionRequest(webUrl, requestOptions.UserLanguages, requestOptions.CancellationToken, requestOptions.Preauthenticate, requestOptions.Interactive)))
                {
                    // Both reads share one context. If the user query fails, webInfo stays set,
                    // userInfo stays null, and the error is only logged.
                    webInfo = this.GetWebInfoInternal(clientContext, requestOptions);
                    userInfo = this.GetCurrentUserInfoInternal(clientContext, requestOptions);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// Gets the web id and current user id of a web
        /// </summary>
        /// <param name="clientContext">The client context to the SharePoint web</param>
        /// <param name="webId">The web id to get</param>
        /// <param name="userLoginName">The user login name to get</param>
        public void GetWebAndUserId(ClientContext clientContext, out Guid webId, out string userLoginName)
        {
            webId = Guid.Empty;
            userLoginName = null;

            Web spWeb = clientContext.Web;

            // The web Id and login name are queued together, so at most one round trip is made.
            if (!spWeb.IsPropertyAvailableOrInstantiated(w => w.Id))
            {
                clientContext.Load(spWeb, w => w.Id);
            }

            User spUser = spWeb.CurrentUser;

            if (!spUser.IsPropertyAvailableOrInstantiated(u => u.LoginName))
            {
                clientContext.Load(spUser, u => u.LoginName);
            }

            clientContext.ExecuteQuery();

            webId = spWeb.Id;
            userLoginName = spUser.LoginName;
        }

        /// <summary>
        /// Gets a <see cref="SxWebInfoCollection"/> for a given web URL
        /// </summary>
        /// <param name="webUrl">The site or web URL</param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns a <see cref="SxWebInfoCollection"/> for a given web URL</returns>
        public SxWebInfoCollection GetSubWebInfos(string webUrl, SxDataServiceRequestOptions requestOptions)
        {
            SxWebInfoCollection subWebInfos = null;

            using (SpClientContext clientContext = this.ConnectionManager.CreateClientContext(new SpConnectionRequest(webUrl, requestOptions.UserLanguages, requestOptions.CancellationToken, requestOptions.Preauthenticate, requestOptions.Interactive)))
            {
                subWebInfos = this.GetSubWebInfosInternal(clientContext, requestOptions);
            }

            return subWebInfos;
        }

        /// <summary>
        /// The Client Object Model (CSOM) requires Windows (x86) or Windows (x64) Installer 3.1 redistributable.
        /// MapToIcon() Indicates the URL of an icon file for a specified document file.
        /// In url's without prefix registry keys are not available and a CLIENTSIDE_IO_EXCEPTION will be thrown.
        /// In these cases we do not load document icons from SharePoint but fall back to file system icons.
        /// </summary>
        /// <param name="webUrl">The site or web URL</param>
        /// <param name="docIcons">The doc icons list to convert</param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns a <see cref="SxDocIconInfo"/> for a given web URL</returns>
        public IEnumerable<SxDocIconInfo> MapToIcons(string webUrl, IEnumerable<string> docIcons, SxDataServiceRequestOptions requestOptions)
        {
            using (SpClientContext clientContext = this.ConnectionManager.CreateClientContext(new SpConnectionRequest(webUrl, requestOptions.UserLanguages, requestOptions.CancellationToken, requestOptions.Preauthenticate, requestOptions.Interactive)))
            {
                // Results are fetched before the context is disposed, so the returned list stays
                // usable after it.
                return this.MapToIconsInternal(clientContext, docIcons, requestOptions);
            }
        }

        /// <summary>
        /// Gets a <see cref="SxWeb"/> for a given web URL and a <see cref="SxNavigationOptions"/>
        /// </summary>
        /// <param name="clientContext">The client context to the SharePoint web</param>
        /// <param name="navigationOptions"><see cref="SxNavigationOptions"/></param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns a <see cref="SxWeb"/> for a given web URL and a <see cref="SxNavigationOptions"/></returns>
        private SxWeb GetWebInternal(ClientContext clientContext, SxNavigationOptions navigationOptions, SxDataServiceRequestOptions requestOptions)
        {
            SxWeb web = new SxWeb();

            SxWebInfo currentWebInfo;
            SxUserInfo currentUserInfo;
            SxListInfoCollection listInfos;
            SxWebInfoCollection subWebInfos;

            this.GetWebDataInternal(clientContext, requestOptions, out currentWebInfo, out currentUserInfo, out listInfos, out subWebInfos);

            web.Info = currentWebInfo;
            web.UserInfo = currentUserInfo;
            web.ListInfos = listInfos;
            web.WebInfos = subWebInfos;

            // Runs before navigation is built, because navigation reads web.Info and the list and
            // sub web collections.
            web.EnsureDefaultProperties();

            web.Navigation = this.GetNavigationInternal(clientContext, web, navigationOptions, requestOptions);

            return web;
        }

        /// <summary>
        /// Gets a <see cref="SxWebInfoCollection"/> for the sub webs of a given parent SxWebInfo
        /// </summary>
        /// <param name="clientContext">The client context to the SharePoint web</param>
        /// <param name="parentWebInfo">The parent web info instance</param>
        /// <param name="requestOptions">The request options</param>
        /// <param name="subWebInfos">The sub web info collection</param>
        /// <param name="listInfos">The list info collection</param>
        private void GetSubWebAndListInfosInternal(ClientContext clientContext, SxWebInfo parentWebInfo, SxDataServiceRequestOptions requestOptions, out SxWebInfoCollection subWebInfos, out SxListInfoCollection listInfos)
        {
            Web spWeb = clientContext.Web;

            // Personal sites never query sub webs and get an empty collection.
            if (parentWebInfo.IsPersonalSite)
            {
                subWebInfos = new SxWebInfoCollection();
            }
            else
            {
                WebCollection spWebs;

                try
                {
                    spWebs = spWeb.GetSubwebsForCurrentUser(null);
                    this.LoadSxWebInfoCollectionPropertiesToContext(clientContext, spWebs);
                    // Any failure, such as the list view threshold error noted below, gives an
                    // empty sub web collection instead of failing the whole web.
                    clientContext.ExecuteQuery();

                    subWebInfos = this.CreateSxWebInfoCollectionFromSpWebCollection(clientContext, spWebs);
                }
                catch
                {
                    // "The attempted operation is prohibited because it exceeds the list view threshold. (Exception from HRESULT: 0x800700DC)")
                    subWebInfos = new SxWebInfoCollection();
                }
            }

            ListCollection spListCollection = spWeb.Lists;
            // Same two-step load as GetListInfosInternal. A second failure propagates to the
            // caller.
            this.LoadSxListInfoCollectionPropertiesToContext(clientContext, spListCollection, true);

            try
            {
                clientContext.ExecuteQuery();
            }
            catch
            {
                // Try without fields property, because the current user has not enough permissions on the list (AccessDenied).
                this.LoadSxListInfoCollectionPropertiesToContext(clientContext, spListCollection, false);
                clientContext.ExecuteQuery();
            }

            listInfos = this.CreateSxListInfoCollectionFromListCollection(clientContext, spListCollection);
        }

        /// <summary>
        /// Gets all data for a web
        /// </summary>
        /// <param name="clientContext">The client context to the SharePoint web</param>
        /// <param name="requestOptions">The request options</param>
        /// <param name="currentWebInfo">The current web infromation</param>
        /// <param name="currentUserInfo">The current user infromation</param>
        /// <param name="listInfos">The lists information</param>
        /// <param name="subWebInfos">The sub web informations</param>
        private void GetWebDataInternal(ClientContext clientContext, SxDataServiceRequestOptions requestOptions, out SxWebInfo currentWebInfo, out SxUserInfo currentUserInfo, out SxListInfoCollection listInfos, out SxWebInfoCollection subWebInfos)
        {
            Web spWeb = clientContext.Web;
            User spUser = spWeb.CurrentUser;
            ListCollection spListCollection = spWeb.Lists;

            // The web and user properties are queued together, so a single ExecuteQuery fetches
            // both, apart from a possible version query.
            this.LoadSxWebInfoPropertiesToContext(clientContext, spWeb);
            this.LoadSxUserInfoPropertiesToContext(clientContext, spUser);
            clientContext.ExecuteQuery();

            // The web URL comes from the context, not from the server.
            currentWebInfo = this.CreateSxWebInfoFromSpWeb(clientContext, spWeb, spWeb.Context.Url);
            currentUserInfo = this.CreateSxUserInfoFromSpUser(clientContext, spUser);

            this.GetSubWebAndListInfosInternal(clientContext, currentWebInfo, requestOptions, out subWebInfos, out listInfos);
        }

        /// <summary>
        /// Gets a <see cref="SxWebInfo"/> for a given web URL
        /// </summary>
        /// <param name="clientContext">The client context to the SharePoint web</param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns a <see cref="SxWebInfo"/> for a given web URL</returns>
        private SxWebInfo GetWebInfoInternal(ClientContext clientContext, SxDataServiceRequestOptions requestOptions)
        {
            Web spWeb = clientContext.Web;

            LoadSxWebInfoPropertiesToContext(clientContext, spWeb);
            clientContext.ExecuteQuery();
            
            return CreateSxWebInfoFromSpWeb(clientContext, spWeb, spWeb.Context.Url);
        }

        /// <summary>
        /// Gets a <see cref="SxWebInfoCollection"/> for a given web URL
        /// </summary>
        /// <param name="clientContext">The client context to the SharePoint web</param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns a <see cref="SxWebInfoCollection"/> for a given web URL</returns>
        public SxWebInfoCollection GetSubWebInfosInternal(ClientContext clientContext, SxDataServiceRequestOptions requestOptions)
        {
            Web spWeb = clientContext.Web;

            // Unlike GetSubWebAndListInfosInternal, there is no fallback here, and a failing query
            // propagates.
            WebCollection spWebs = spWeb.GetSubwebsForCurrentUser(null);
            LoadSxWebInfoCollectionPropertiesToContext(clientContext, spWebs);
            clientContext.ExecuteQuery();

            return CreateSxWebInfoCollectionFromSpWebCollection(clientContext, spWebs);
        }

        /// <summary>
        /// The Client Object Model (CSOM) requires Windows (x86) or Windows (x64) Installer 3.1 redistributable.
        /// MapToIcon() Indicates the URL of an icon file for a specified document file.
        /// In url's without prefix registry keys are not available and a CLIENTSIDE_IO_EXCEPTION will be thrown.
        /// In these cases we do not load document icons from SharePoint but fall back to file system icons.
        /// </summary>
        /// <param name="clientContext">The client context to the SharePoint web</param>
        /// <param name="docIcons">The doc icons list to convert</param>
        /// <param name="requestOptions">The request options</param>
        /// <returns>Returns a <see cref="SxDocIconInfo"/> for a given web URL</returns>
        private IEnumerable<SxDocIconInfo> MapToIconsInternal(ClientContext clientContext, IEnumerable<string> docIcons, SxDataServiceRequestOptions requestOptions)
        {
            Web spWeb = clientContext.Web;

            List<SxDocIconInfo> result = new List<SxDocIconInfo>();

            foreach (string docIcon in docIcons)
            {
                // MapToIcon only queues a request. The results are filled by the single
                // ExecuteQuery below, and one failing entry fails the whole batch.
                result.Add(new SxDocIconInfo() { FileName = docIcon, MapToIconResult = spWeb.MapToIcon(docIcon, string.Empty, IconSize.Size16) });
            }

            // Runs even for an empty docIcons sequence, which then returns an empty list.
            clientContext.ExecuteQuery();

            return result;
        }
        #endregion
    }
}
