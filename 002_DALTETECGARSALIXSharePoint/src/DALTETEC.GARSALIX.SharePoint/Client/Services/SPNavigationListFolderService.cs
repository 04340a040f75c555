/*
 * Builds folder navigation trees and item counts for a SharePoint list by calling the Lists SOAP
 * web service's GetListItems for the list and folder named by a navigation element. Folder trees
 * come from ResolveListFolders, which reads folder rows ordered by URL and nests them by URL
 * prefix. On a SOAP server fault it falls back to a paged read that collects, sorts and nests
 * folders the same way. Each call gets a service proxy from the web service locator. On other
 * errors it retries up to three times while the locator reports the error handled, then rethrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.SharePoint.Client.Models;

namespace DALTETEC.GARSALIX.SharePoint.Client.Services
{
    public class SPNavigationListFolderService
    {
        public SPNavigationListFolderService(IWebServiceLocator webServiceLocator)
        {
            WebServiceLocator = webServiceLocator;
        }

        public IWebServiceLocator WebServiceLocator { get; private set; }

        /// <summary>
        /// Strips one leading slash: "/a/b" gives "a/b" and "//a" gives "/a". A null argument
        /// throws.
        /// </summary>
        private string EnsureFolderUrl(string folderUrl)
        {
            string newFolderUrl = folderUrl;

            if (newFolderUrl.StartsWith("/"))
            {
                newFolderUrl = newFolderUrl.Remove(0, 1);
            }

            return newFolderUrl;
        }

        /// <summary>
        /// Asks the service for at most one folder row directly in the element's folder and answers
        /// whether the returned ItemCount is above zero. A missing rs:data element or an unreadable
        /// count gives false.
        /// </summary>
        public bool CanGetNavigationFromList(ISPNavigationElement listNavigation, CancellationToken cancellationToken, int retryCounter = 0)
        {
            bool result = false;

            try
            {
                using (WebServices.Lists.Lists listWs = WebServiceLocator.GetService<WebServices.Lists.Lists>(listNavigation.WebServiceContract, cancellationToken, true, true))
                {
                    XmlDocument xmlDoc = new XmlDocument();

                    XmlNode queryNode = xmlDoc.CreateNode(XmlNodeType.Element, "Query", "");
                    // FSObjType 1 marks folder rows, so only folders are counted, and Scope=''
                    // keeps the query to the folder itself.
                    queryNode.InnerXml = "<Where><Eq><FieldRef Name='FSObjType'/><Value Type='Text'>1</Value></Eq></Where>";

                    XmlNode viewFieldsNode = xmlDoc.CreateNode(XmlNodeType.Element, "ViewFields", "");
                    viewFieldsNode.InnerXml = "<FieldRef Name='FSObjType'/>";

                    XmlNode queryOptionsNode = xmlDoc.CreateNode(XmlNodeType.Element, "QueryOptions", "");
                    queryOptionsNode.InnerXml = "<ViewAttributes Scope=''/>";

                    // The Folder option points the query at the element's URL instead of the list
                    // root.
                    XmlNode folderNode = xmlDoc.CreateElement("Folder");
                    folderNode.InnerText = listNavigation.Url;
                    queryOptionsNode.AppendChild(folderNode);

                    // A row limit of "1" is enough, since only the presence of a folder matters.
                    XmlNode queryResultXmlNode = listWs.GetListItems(listNavigation.InternalName, "", queryNode, viewFieldsNode, "1", queryOptionsNode, null);
                    XmlElement rsData = queryResultXmlNode["rs:data"];
                    if (rsData != null && rsData.Attributes != null)
                    {
                        int itemCount = 0;
                        XmlAttribute itemCountAttr = rsData.Attributes["ItemCount"];
                        if (itemCountAttr != null && itemCountAttr.Value != null && int.TryParse(itemCountAttr.Value, out itemCount))
                        {
                            result = itemCount > 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // NOTE: SOAP server exception (due to invalid XML) - just say yes
                if (ex.ToString().ToLower().Contains("soapserverexception"))
                {
                    result = true;
                }
                else if (retryCounter < 3 && WebServiceLocator.TryHandleServiceException(listNavigation.WebServiceContract, ex))
                {
                    // Each retry passes retryCounter + 1, so at most three retries follow the
                    // first attempt before the exception is rethrown.
                    result = CanGetNavigationFromList(listNavigation, cancellationToken, retryCounter + 1);
                }
                else
                {
                    throw ex;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the folder tree below the element: nested to any depth when reqursive is true,
        /// otherwise only its direct subfolders. The retry count always starts at zero.
        /// </summary>
        public ISPNavigationElementCollection GetNavigationFromList(ISPNavigationElement listNavigation, bool reqursive, CancellationToken cancellationToken)
        {
            return ResolveListFolders(listNavigation, reqursive, cancellationToken, 0);
        }

        /// <summary>
        /// Reads up to 5000 folder rows in one call and converts them into a nested folder tree. It
        /// then puts the element's existing non-folder children in front of the folders.
        /// </summary>
        private ISPNavigationElementCollection ResolveListFolders(ISPNavigationElement listNavigation, bool reqursive, CancellationToken cancellationToken, int retryCounter = 0)
        {
            ISPNavigationElementCollection result = null;

            try
            {
                XmlNodeList xmlFolderNodes = null;

                // NOTE: get all folders from list
                using (WebServices.Lists.Lists listWs = WebServiceLocator.GetService<WebServices.Lists.Lists>(listNavigation.WebServiceContract, cancellationToken, true, true))
                {
                    #region web service call parameters

                    XmlDocument xmlDoc = new XmlDocument();

                    XmlNode queryNode = xmlDoc.CreateNode(XmlNodeType.Element, "Query", "");
                    // Rows are ordered by FileRef descending. The converter walks them backwards,
                    // so folders are added in ascending URL order.
                    queryNode.InnerXml = "<Where><Eq><FieldRef Name='FSObjType'/><Value Type='Integer'>1</Value></Eq></Where>" + 
                                         "<OrderBy><FieldRef Name='FileRef' Ascending='FALSE'></FieldRef></OrderBy>";

                    XmlNode viewFieldsNode = xmlDoc.CreateNode(XmlNodeType.Element, "ViewFields", "");
                    viewFieldsNode.InnerXml = "<FieldRef Name='FSObjType'/><FieldRef Name='FileRef'/>";

                    XmlNode queryOptionsNode = xmlDoc.CreateNode(XmlNodeType.Element, "QueryOptions", "");
                        
                    if (reqursive)
                    {
                        // RecursiveAll returns folders at every depth below the Folder URL, which
                        // the converter then nests; without it only direct subfolders come back.
                        queryOptionsNode.InnerXml = "<ViewAttributes Scope='RecursiveAll'/><IncludeMandatoryColumns>FALSE</IncludeMandatoryColumns><ViewFieldsOnly>TRUE</ViewFieldsOnly>";
                    }
                    else
                    {
                        queryOptionsNode.InnerXml = "<IncludeMandatoryColumns>FALSE</IncludeMandatoryColumns><ViewFieldsOnly>TRUE</ViewFieldsOnly>";
                        queryOptionsNode.InnerXml += "<ViewAttributes Scope=''/>";
                    }

                    XmlNode folderNode = xmlDoc.CreateElement("Folder");
                    folderNode.InnerText = listNavigation.Url;
                    queryOptionsNode.AppendChild(folderNode);

                    #endregion

                    XmlNode queryResultXmlNode = listWs.GetListItems(listNavigation.InternalName, null, queryNode, viewFieldsNode, "5000", queryOptionsNode, null);
                    // The response is reloaded into xmlDoc so the XPath below runs on the document
                    // whose name table the namespace manager uses.
                    xmlDoc.LoadXml(queryResultXmlNode.OuterXml);

                    XmlNamespaceManager nsMgr = new XmlNamespaceManager(xmlDoc.NameTable);
                    nsMgr.AddNamespace("rs", "urn:schemas-microsoft-com:rowset");
                    nsMgr.AddNamespace("z", "#RowsetSchema");
                    nsMgr.AddNamespace("rootNS", "http://schemas.microsoft.com/sharepoint/soap");
                    // Rows sit in the #RowsetSchema namespace under the z prefix, so the XPath
                    // needs the namespace manager.
                    xmlFolderNodes = xmlDoc.SelectNodes("//z:row", nsMgr);
                }

                // The element's Url is the prefix that every folder row's URL is compared against.
                result = ConvertFromListItemsXml(listNavigation, listNavigation.Url, xmlFolderNodes);

                // NOTE: we have to display list items only for root folder, so - it is only position "0" (after conversion of folders)

                int itemCounter = 0;
                if (listNavigation.Children != null && listNavigation.Children.Count > 0)
                {
                    // Each child is cast to SPNavigationElement, so every child must be of that
                    // class. Example: existing children [file1, folderX, file2] give file1 at 0
                    // and file2 at 1, ahead of the new folders. folderX is not kept, since the
                    // folders are rebuilt above.
                    foreach (SPNavigationElement file in listNavigation.Children)
                    {
                        if (file.Type != SPNavigationElementType.Folder)
                        {
                            result.Insert(itemCounter, file);
                            itemCounter++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // NOTE: SOAP server exception (due to invalid XML) - some old/new libraries throw "SOAP server exception" using GetListItemsWithUniqePermissions()
                //       here we try to use fallback logic
                if (ex.ToString().ToLower().Contains("soapserverexception"))
                {
                    // The fallback only runs while retryCounter is below 3; past that the method
                    // returns null.
                    if (retryCounter < 3)
                    {
                        result = ResolveListFoldersUsingIterator(listNavigation, reqursive, cancellationToken);
                    }
                }
                else if (retryCounter < 3 && WebServiceLocator.TryHandleServiceException(listNavigation.WebServiceContract, ex))
                {
                    result = ResolveListFolders(listNavigation, reqursive, cancellationToken, retryCounter + 1);
                }
                else
                {
                    throw ex;
                }
            }

            return result;
        }

        /// <summary>
        /// Fallback that reads every row of the folder, folders and files alike, in pages of 200.
        /// It keeps only folder rows, keyed by their URL, and builds the tree from them in URL
        /// order.
        /// </summary>
        private ISPNavigationElementCollection ResolveListFoldersUsingIterator(ISPNavigationElement listNavigation, bool reqursive, CancellationToken cancellationToken)
        {
            ISPNavigationElementCollection result = null;

            try
            {
                Dictionary<string, XmlNode> _FoldersCacheDictionary = new Dictionary<string, XmlNode>();

                // NOTE: get all folders from list
                using (WebServices.Lists.Lists listWs = WebServiceLocator.GetService<WebServices.Lists.Lists>(listNavigation.WebServiceContract, cancellationToken, true, true))
                {
                    #region web service call parameters

                    XmlDocument xmlDoc = new XmlDocument();

                    XmlNode queryNode = xmlDoc.CreateNode(XmlNodeType.Element, "Query", "");
                    queryNode.InnerXml = "<OrderBy><FieldRef Name='FileRef' Ascending='FALSE'></FieldRef></OrderBy>";

                    XmlNode viewFieldsNode = xmlDoc.CreateNode(XmlNodeType.Element, "ViewFields", "");
                    viewFieldsNode.InnerXml = "<FieldRef Name='FSObjType'/><FieldRef Name='FileRef'/>";

                    XmlNode queryOptionsNode = xmlDoc.CreateNode(XmlNodeType.Element, "QueryOptions", "");

                    if (reqursive)
                    {
                        queryOptionsNode.InnerXml = "<ViewAttributes Scope='RecursiveAll'/>";
                    }
                    else
                    {
                        queryOptionsNode.InnerXml = "<ViewAttributes Scope=''/>";
                    }

                    XmlNode folderNode = xmlDoc.CreateElement("Folder");
                    folderNode.InnerText = listNavigation.Url;
                    queryOptionsNode.AppendChild(folderNode);

                    #endregion

                    // Holds the ListItemCollectionPositionNext token of the previous page; an
                    // empty value means the first request, sent without a Paging element.
                    string xmlRowCollectionPostion = String.Empty;
                    bool isLastPage = false;

                    while (!isLastPage)
                    {
                        if (!String.IsNullOrWhiteSpace(xmlRowCollectionPostion))
                        {
                            // For later pages, QueryOptions is rebuilt with the same scope and
                            // folder plus a Paging element carrying the token from the previous
                            // page.
                            queryOptionsNode = xmlDoc.CreateNode(XmlNodeType.Element, "QueryOptions", "");

                            if (reqursive)
                            {
                                queryOptionsNode.InnerXml = "<ViewAttributes Scope='RecursiveAll'/>";
                            }
                            else
                            {
                                queryOptionsNode.InnerXml = "<ViewAttributes Scope=''/>";
                            }

                            folderNode = xmlDoc.CreateElement("Folder");
                            folderNode.InnerText = listNavigation.Url;
                            queryOptionsNode.AppendChild(folderNode);

                            XmlNode pagingNode = xmlDoc.CreateElement("Paging");
                            queryOptionsNode.AppendChild(pagingNode);
                            XmlAttribute pagingPositionAttr = xmlDoc.CreateAttribute("ListItemCollectionPositionNext");
                            pagingPositionAttr.InnerText = xmlRowCollectionPostion;
                            pagingNode.Attributes.Append(pagingPositionAttr);
                        }

                        // NOTE: not using CAML queries - there is a BUG in SP2007 - wrong values returned if query contains OrderBy !!! 
                        XmlNode queryResultXmlNode = listWs.GetListItems(listNavigation.InternalName, "", null, viewFieldsNode, "200", queryOptionsNode, null);
                        xmlDoc.LoadXml(queryResultXmlNode.OuterXml);

                        #region folder node iterator

                        XmlDocument tmpXmlDoc = new XmlDocument();
                        // A second copy of the page is used to read the rs:data paging token,
                        // apart from xmlDoc, whose rows go into the dictionary.
                        tmpXmlDoc.LoadXml(queryResultXmlNode.OuterXml);

                        XmlNamespaceManager nsMgr = new XmlNamespaceManager(xmlDoc.NameTable);
                        nsMgr.AddNamespace("rs", "urn:schemas-microsoft-com:rowset");
                        nsMgr.AddNamespace("z", "#RowsetSchema");
                        nsMgr.AddNamespace("rootNS", "http://schemas.microsoft.com/sharepoint/soap");

                        // Reset before reading, so a page without a next-position token leaves it
                        // empty and ends the loop.
                        xmlRowCollectionPostion = String.Empty;
                        XmlNode dataNode = tmpXmlDoc.SelectSingleNode("//rs:data", nsMgr);
                        if (dataNode != null && (dataNode.Attributes != null && dataNode.Attributes.Count > 0))
                        {
                            if (dataNode.Attributes["ListItemCollectionPositionNext"] != null)
                            {
                                xmlRowCollectionPostion = dataNode.Attributes["ListItemCollectionPositionNext"].Value;
                            }
                        }

                        XmlNodeList xmlFolderNodes = xmlDoc.SelectNodes("//z:row", nsMgr);
                        for (int i = 0; i < xmlFolderNodes.Count; i++)
                        {
                            try
                            {
                                XmlNode folderNodeItem = xmlFolderNodes[i];
                                // NOTE: 0 - document, 1 - folder
                                if (folderNodeItem.Attributes["ows_FSObjType"].Value.EndsWith(";#1"))
                                {
                                    string folderNodeItemUrl = folderNodeItem.Attributes["ows_FileRef"].Value;
                                    // NOTE: remove node ID from name and add to dictionary
                                    folderNodeItemUrl = folderNodeItemUrl.Replace(folderNodeItem.Attributes["ows_ID"].Value + ";#", String.Empty);
                                    // Example: ows_ID "7" and ows_FileRef "7;#Lists/Docs/A" give
                                    // the key "Lists/Docs/A". A duplicate URL makes Add throw,
                                    // which the catch below swallows, so the first row seen for a
                                    // URL is kept. Rows missing an attribute are skipped the same
                                    // way.
                                    _FoldersCacheDictionary.Add(folderNodeItemUrl, folderNodeItem);
                                }
                            }
                            catch (Exception ex)
                            {
                                // NOTE: to avoid invalid "Attribute does not exist" errors
                            }
                        }

                        // The loop ends through this break once the service returns no
                        // next-position token.
                        if (!String.IsNullOrWhiteSpace(xmlRowCollectionPostion))
                        {
                            continue;
                        }
                        else
                        {
                            break;
                        }
                        
                        #endregion
                    }

                    // NOTE: otherwise - static SortedDictionary - displays as folders of list - like "Forms" !!!
                    List<XmlNode> xmlFoldersList = new List<XmlNode>();
                    // Keys are sorted ascending and then copied in reverse, so xmlFoldersList is
                    // in descending URL order, like the rows of the direct query.
                    List<string> keys = new List<string>(_FoldersCacheDictionary.Keys);
                    keys.Sort();

                    // NOTE: reverse sort - THIS IS VERY IMPORTANT - we have to compare child nodes later - in ConvertFromListItemsXml !!!!!
                    for (int i = _FoldersCacheDictionary.Count - 1; i > -1; i--)
                    {
                        try
                        {
                            string key = keys[i];
                            xmlFoldersList.Add(_FoldersCacheDictionary[key]);
                        }
                        catch (Exception ex)
                        {
                        }
                    }

                    // Converts the collected rows into the same nested structure that
                    // ResolveListFolders builds.
                    result = ConvertFromListItemsXmlEx(listNavigation, listNavigation.Url, xmlFoldersList);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged in the debug category with high priority and rethrown with
                // its stack trace intact.
                Logger.Current.Log(ex.ToString(), Infrastructure.Logging.Category.Debug, Priority.High);

                throw;
            }

            return result;
        }

        /// <summary>
        /// Builds one level of the folder tree from a list of row nodes and recurses into each
        /// folder it finds. Walking backwards turns descending-ordered input into ascending URL
        /// order. Each call scans the whole list, keeping only rows whose URL lies directly under
        /// parentFolderUrl.
        /// </summary>
        private SPNavigationElementCollection ConvertFromListItemsXmlEx(ISPNavigationElement parentNavigation, string parentFolderUrl, List<XmlNode> xmlFolders)
        {
            var items = new SPNavigationElementCollection();
            //NOTE: backward order - since we are removing nodes - we have to do backward cycle !!!
            for (int i = xmlFolders.Count - 1; i > -1; i--)
            {
                XmlNode xmlFolder = xmlFolders[i];
                #region new code

                string itemFullUrl = "/" + xmlFolder.Attributes["ows_FileRef"].Value;

                // NOTE: remove node ID from name
                itemFullUrl = itemFullUrl.Replace(xmlFolder.Attributes["ows_ID"].Value + ";#", String.Empty);

                // Example: with parentFolderUrl "/Lists/Docs", the row URL "/Lists/Docs/A" gives
                // "A", a direct child, while "/Lists/Docs/A/B" gives "A/B" and is left for the
                // recursive call on A. Rows outside the parent keep their leading slash and are
                // skipped too.
                string itemRelativeUrl = itemFullUrl.Replace(parentFolderUrl + "/", String.Empty);


                if (!itemRelativeUrl.Contains("/"))
                {
                    xmlFolder.ParentNode.RemoveChild(xmlFolder);
                    // The child copies list identity, service contract and names from the parent;
                    // only Url and DisplayName are its own.
                    ISPNavigationElement childFolder = new SPNavigationElement();
                    childFolder.Type = SPNavigationElementType.Folder;
                    childFolder.InternalName = parentNavigation.InternalName;
                    childFolder.BaseTemplate = parentNavigation.BaseTemplate;
                    childFolder.BaseType = parentNavigation.BaseType;
                    childFolder.WebServiceContract = parentNavigation.WebServiceContract;
                    childFolder.RootFolderUrl = parentNavigation.RootFolderUrl;
                    childFolder.ListName = parentNavigation.ListName;
                    childFolder.WebName = parentNavigation.WebName;
                    childFolder.Url = itemFullUrl;
                    childFolder.DisplayName = itemRelativeUrl;
                    childFolder.Children = ConvertFromListItemsXmlEx(childFolder, itemFullUrl, xmlFolders);
                    items.Add((SPNavigationElement)childFolder);
                }
                #endregion
            }

            return items;
        }

        /// <summary>
        /// Same level-by-level nesting as ConvertFromListItemsXmlEx, but over the node list from a
        /// single query. Rows without ows_FileRef are skipped.
        /// </summary>
        private SPNavigationElementCollection ConvertFromListItemsXml(ISPNavigationElement parentNavigation, string parentFolderUrl, XmlNodeList xmlFolders)
        {
            var items = new SPNavigationElementCollection();
            //NOTE: backward order - since we are removing nodes - we have to do backward cycle !!!
            for (int i = xmlFolders.Count - 1; i > -1; i--)
            {
                XmlNode xmlFolder = xmlFolders[i];
                #region new code
                if (xmlFolder.Attributes["ows_FileRef"] != null)
                {
                    
                    string itemFullUrl = "/" + xmlFolder.Attributes["ows_FileRef"].Value;

                    // NOTE: remove node ID from name
                    itemFullUrl = itemFullUrl.Replace(xmlFolder.Attributes["ows_ID"].Value + ";#", String.Empty);

                    string itemRelativeUrl = itemFullUrl.Replace(parentFolderUrl + "/", String.Empty);


                    if (!itemRelativeUrl.Contains("/"))
                    {
                        xmlFolder.ParentNode.RemoveChild(xmlFolder);
                        ISPNavigationElement childFolder = new SPNavigationElement();
                        childFolder.Type = SPNavigationElementType.Folder;
                        childFolder.InternalName = parentNavigation.InternalName;
                        childFolder.BaseTemplate = parentNavigation.BaseTemplate;
                        childFolder.BaseType = parentNavigation.BaseType;
                        childFolder.WebServiceContract = parentNavigation.WebServiceContract;
                        childFolder.RootFolderUrl = parentNavigation.RootFolderUrl;
                        childFolder.ListName = parentNavigation.ListName;
                        childFolder.WebName = parentNavigation.WebName;
                        childFolder.Url = itemFullUrl;
                        childFolder.DisplayName = itemRelativeUrl;
                        // The recursion reuses the same node list with this folder's full URL as
                        // the new parent, so each tree level is one level of recursion.
                        childFolder.Children = ConvertFromListItemsXml(childFolder, itemFullUrl, xmlFolders);

                        items.Add((SPNavigationElement)childFolder);
                    }
                }
                #endregion
            }

            return items;
        }

        /// <summary>
        /// Counts every row at any depth below the element's folder by fetching only the Id field
        /// and counting the z:row elements in the response.
        /// </summary>
        private int ResolveItemsCount(ISPNavigationElement listNavigation, CancellationToken cancellationToken, int retryCounter = 0)
        {
            int result = 0;

            try
            {
                XmlNodeList xmlFolderNodes = null;

                using (WebServices.Lists.Lists listWs = WebServiceLocator.GetService<WebServices.Lists.Lists>(listNavigation.WebServiceContract, cancellationToken, true, true))
                {
                    #region web service call parameters

                    XmlDocument xmlDoc = new XmlDocument();

                    XmlNode queryNode = xmlDoc.CreateNode(XmlNodeType.Element, "Query", "");
                    queryNode.InnerXml = "<OrderBy><FieldRef Name='Id' Ascending='FALSE'></FieldRef></OrderBy>";

                    XmlNode viewFieldsNode = xmlDoc.CreateNode(XmlNodeType.Element, "ViewFields", "");
                    viewFieldsNode.InnerXml = "<FieldRef Name='Id'/>";

                    XmlNode queryOptionsNode = xmlDoc.CreateNode(XmlNodeType.Element, "QueryOptions", "");

                    queryOptionsNode.InnerXml = "<ViewAttributes Scope='RecursiveAll'/>";

                    XmlNode folderNode = xmlDoc.CreateElement("Folder");
                    folderNode.InnerText = listNavigation.Url;
                    queryOptionsNode.AppendChild(folderNode);

                    #endregion

                    // A row limit of Int32.MaxValue lets one call return all rows, so the count is
                    // the number of rows in this single response.
                    XmlNode queryResultXmlNode = listWs.GetListItems(listNavigation.InternalName, listNavigation.ViewName, queryNode, viewFieldsNode, Int32.MaxValue.ToString(), queryOptionsNode, null);
                    xmlDoc.LoadXml(queryResultXmlNode.OuterXml);

                    XmlNamespaceManager nsMgr = new XmlNamespaceManager(xmlDoc.NameTable);
                    nsMgr.AddNamespace("rs", "urn:schemas-microsoft-com:rowset");
                    nsMgr.AddNamespace("z", "#RowsetSchema");
                    nsMgr.AddNamespace("rootNS", "http://schemas.microsoft.com/sharepoint/soap");
                    xmlFolderNodes = xmlDoc.SelectNodes("//z:row", nsMgr);

                    result = xmlFolderNodes.Count;
                }
            }
            catch (Exception ex)
            {
                if (retryCounter < 3 && WebServiceLocator.TryHandleServiceException(listNavigation.WebServiceContract, ex))
                {
                    // Retries with retryCounter + 1 while the locator reports the error handled,
                    // up to three retries, then rethrows.
                    result = ResolveItemsCount(listNavigation, cancellationToken, retryCounter + 1);
                }
                else
                {
                    throw ex;
                }
            }

            return result;
        }

        public int GetItemsCount(ISPNavigationElement listNavigation, CancellationToken cancellationToken)
        {
            // Public entry for the count; the retry count always starts at zero.
            return ResolveItemsCount(listNavigation, cancellationToken, 0);
        }
    }
}
