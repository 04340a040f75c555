/*
 * Builds navigation trees of SharePoint webs, lists and folders, mostly by calling SxDataService
 * and turning its results into SPNavigationElement objects. LoadWebNode resolves an arbitrary URL
 * to its containing web by trying ever shorter URLs. LoadWebElementChildren fetches a web's
 * navigation through GetWebNavigationUsingSx and converts it node by node with the ParseSx
 * methods. LoadListOrFolderElementChildren lists a list's subfolders over a client context and
 * falls back to SPNavigationListFolderService when that path throws. Exclusions is state shared
 * across calls: the first non-null list passed to a load method is kept and later used to drop
 * nodes by title.
 */
namespace DALTETEC.GARSALIX.SharePoint.Client.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using DALTETEC.GARSALIX.Infrastructure.Composition;
    using DALTETEC.GARSALIX.Infrastructure.Diagnostics;
    using DALTETEC.GARSALIX.Infrastructure.Localization;
    using DALTETEC.GARSALIX.Infrastructure.Logging;
    using DALTETEC.GARSALIX.SharePoint.Client.Models;
    using DALTETEC.GARSALIX.SharePoint.Client.Services;
    using DALTETEC.GARSALIX.SharePoint.Sx;
    using DALTETEC.GARSALIX.SharePoint.WebServices;

    /// <summary>
    /// Represents an SPNavigation data service abstraction layer.
    /// </summary>
    public class SPNavigationService : ISPNavigationService
    {
        #region constructors, default initializer...
        /// <summary>
        /// Each collaborator is stored as given, without null checks, so a null dependency only
        /// surfaces when a method that uses it runs.
        /// </summary>
        public SPNavigationService(IWebServiceLocator webServiceLocator, SxDataService dataService, SPNavigationListFolderService spNavigationListFolderService)
        {
            this.WebServiceLocator = webServiceLocator;
            this.DataService = dataService;
            this.SPNavigationListFolderService = spNavigationListFolderService;
        }
        #endregion constructors, default initializer...

        #region properties...
        public IWebServiceLocator WebServiceLocator { get; private set; }

        public SPNavigationListFolderService SPNavigationListFolderService { get; private set; }

        /// <summary>Gets an <see cref="SxDataService"/> instance.</summary>
        public SxDataService DataService { get; private set; }

		/// <summary>
		/// Set only while still null, so the first non-null list given to
		/// LoadFollowedSitesAndGroups, LoadWebElementChildren or LoadListOrFolderElementChildren
		/// stays in effect for this instance. ParseSxNavigationNode looks up lowercased titles in
		/// it, so only lowercase entries can match.
		/// </summary>
		private IList<string> Exclusions { get; set; }

        #endregion properties...

        #region public methods...
        /// <summary>Loads navigation element based on the URL provided.</summary>
        public ISPNavigationElement LoadWebNode(Uri webUri, CancellationToken cancellationToken)
        {
            if (webUri == null)
            {
                throw new ArgumentNullException("webUri");
            }

            // LoadWebNodeInternal calls GetLeftPart(UriPartial.Authority) and trims path segments,
            // and both need an absolute URI.
            if (!webUri.IsAbsoluteUri)
            {
                throw new ArgumentOutOfRangeException("webUri");
            }

			// The first pass does not prompt for credentials; LoadWebNodeInternal reruns itself
			// with prompting allowed if that pass finds no web.
			return this.LoadWebNodeInternal(webUri, cancellationToken, false);
        }

        /// <summary>
        /// Re-reads a known web by its Url with an interactive request that allows three retries,
        /// and returns a fresh Web element. Unlike the Uri overload, it does no URL trimming, and
        /// webNode is used without a null check.
        /// </summary>
        public ISPNavigationElement LoadWebNode(ISPNavigationElement webNode, CancellationToken cancellationToken)
        {
            ISPNavigationElement root = null;

            SxDataServiceRequestOptions opt = new SxDataServiceRequestOptions()
            {
                CancellationToken = cancellationToken,
                Interactive = true,
                MaxRetryCount = 3,
                Preauthenticate = true,
                UserLanguages = ServiceLocator.Current.GetInstance<ILocalizationService>().UserLanguages
            };

            SxWebInfo webInfo = this.DataService.GetWebInfo(webNode.Url, opt);

            root = new SPNavigationElement();
            root.Type = SPNavigationElementType.Web;
            root.Url = webInfo.Url;
            root.WebServiceContract = new WebServiceContract(webInfo.Url);
            root.DisplayName = webInfo.Title;
            root.BaseTemplate = webInfo.WebTemplate;
            // InternalName carries the web id as a Guid string, the same form
            // ParseSxNavigationNode gives web nodes.
            root.InternalName = webInfo.Id.ToString();

            return root;
        }

        /// <summary>
        /// Returns the data service's followed sites and groups as they come back. The exclusions
        /// argument only seeds Exclusions for later parsing; this method does not apply it to the
        /// result.
        /// </summary>
        public ISPNavigationElementCollection LoadFollowedSitesAndGroups(string webUrl, IList<string> exclusions, CancellationToken cancellationToken)
        {
            SxDataServiceRequestOptions opt = new SxDataServiceRequestOptions()
            {
                CancellationToken = cancellationToken,
                Interactive = true,
                MaxRetryCount = 3,
                Preauthenticate = true,
                UserLanguages = ServiceLocator.Current.GetInstance<ILocalizationService>().UserLanguages
            };

            SxNavigationOptions navOpt = new SxNavigationOptions() { LoadFollowingSites = true, LoadFollowingGroups = true };

            if (this.Exclusions == null)
            {
                this.Exclusions = exclusions;   
            }

            return this.DataService.GetFollowedSitesAndGroups(webUrl, navOpt, opt);
        }

        /// <summary>Loads the navigation element children of a web.</summary>
        public ISPNavigationElementCollection LoadWebElementChildren(
			ISPNavigationElement parentElement, 
			bool resolveSharxXNavigation, 
			bool resolveQuickLaunchNavigation, 
			bool resolveListsWhenQuickLaunchIsDisabledOrEmpty, 
			bool resolveSubwebsWhenQuickLaunchIsDisabledOrEmpty, 
			IList<string> exclusions,
			CancellationToken cancellationToken)
        {
            if (parentElement == null)
            {
                throw new ArgumentNullException("parentElement");
            }

			if (this.Exclusions == null)
			{
				this.Exclusions = exclusions;
			}

            return this.GetWebNavigationUsingSx(
                parentElement, 
                resolveSharxXNavigation,
                resolveQuickLaunchNavigation,
                resolveListsWhenQuickLaunchIsDisabledOrEmpty,
                resolveSubwebsWhenQuickLaunchIsDisabledOrEmpty,
                cancellationToken);
        }

		/// <summary>
		/// Returns the children of a list or folder node. Non-folder children already on
		/// parentElement are kept, and the list's subfolders are loaded fresh through a client
		/// context. Any exception on that path, including cancellation, reaches the outer catch,
		/// which answers through SPNavigationListFolderService.GetNavigationFromList instead.
		/// </summary>
		public ISPNavigationElementCollection LoadListOrFolderElementChildren(ISPNavigationElement parentElement, bool reqursive, IList<string> exclusions, CancellationToken cancellationToken)
		{
            if (parentElement == null)
			{
				throw new ArgumentNullException("parentElement");
			}

			if (this.Exclusions == null)
			{
				this.Exclusions = exclusions;
			}

            try
            {
                using (new PerformanceMonitoredScope("SPNavigationService->LoadListOrFolderElementChildren"))
                {
					ISPNavigationElement list = parentElement;
					Guid listId = Guid.Empty;

                    // InternalName must parse as the list's Guid. Otherwise nothing is requested,
                    // and the method reaches the final return null without trying the fallback
                    // service.
                    if (Guid.TryParse(list.InternalName, out listId))
					{
						var requestOptions = new SxDataServiceRequestOptions()
						{
							Interactive = true,
							MaxRetryCount = 3,
							Preauthenticate = true,
							UserLanguages = ServiceLocator.Current.GetInstance<ILocalizationService>().UserLanguages,
							CancellationToken = cancellationToken
						};

						using (var clientContext = this.DataService.GetClientContext(list.WebServiceContract.ServiceUrl, requestOptions))
						{
                             SPNavigationElementCollection elements = new SPNavigationElementCollection();

							// Existing Folder children are left out because
							// LoadFolderNavigationReqursive adds the current subfolders again;
							// keeping them would list each folder twice.
							if (parentElement.Children != null)
							{
								foreach (SPNavigationElement element in parentElement.Children)
								{
									if (element.Type != SPNavigationElementType.Folder)
									{
										elements.Add(element);
									}
								}
							}

							try
							{
								// A failure is logged at High priority and rethrown, so the outer
								// catch still switches to the fallback service.
								LoadFolderNavigationReqursive(list, elements, listId, reqursive, clientContext, cancellationToken);
							}
							catch (Exception ex)
							{
								Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);;
								throw ex;
							}

							return elements;
						}
					}
				}
			}
			catch (Exception exception)
			{
                // The fallback runs under its own performance scope, since the first scope was
                // disposed when the exception left the try block.
                using (new PerformanceMonitoredScope("SPNavigationService->LoadListOrFolderElementChildren"))
                {
                    return this.SPNavigationListFolderService.GetNavigationFromList(parentElement, reqursive, cancellationToken);
                }
			}

			return null;
		}

		/// <summary>
		/// Adds one Folder element per subfolder of parentElement to parentCollection, sorted by
		/// name. When reqursive is true, it then descends into each new folder, so every level is
		/// filled before any of its folders is expanded. Cancellation is checked once per folder
		/// visited. Example: a parent at .../Docs with subfolders B and A gets .../Docs/A and then
		/// .../Docs/B, each with an empty Children collection that the recursion fills.
		/// </summary>
		private void LoadFolderNavigationReqursive(ISPNavigationElement parentElement, ISPNavigationElementCollection parentCollection, Guid listId, bool reqursive, Microsoft.SharePoint.Client.ClientContext clientContext, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			IList<string> folders = this.DataService.GetSubFolderNames(clientContext, listId, parentElement.Url);

			// A null result adds nothing. The sort casts to List<string>, so GetSubFolderNames
			// must return that concrete type or the cast throws.
			if (folders != null)
			{
				((List<string>)folders).Sort();

				foreach (string folder in folders)
				{
					// Each folder starts as a clone of its parent, then gets its own type, name
					// and URL, plus an empty Children collection for a recursive pass to fill.
					ISPNavigationElement fld = parentElement.Clone();
					fld.Type = SPNavigationElementType.Folder;
					fld.DisplayName = folder;
					fld.Url = fld.Url + "/" + folder;
					fld.Children = new SPNavigationElementCollection();

					// The cast requires Clone to return an SPNavigationElement.
					parentCollection.Add((SPNavigationElement)fld);
				}

				if (reqursive)
				{
					// Walks the whole collection, so non-folder entries and folders without a
					// Children collection are skipped. At the top level, this is how the copied
					// non-folder children are passed over.
					foreach (ISPNavigationElement fld in parentCollection)
					{
						if (fld.Type != SPNavigationElementType.Folder || fld.Children == null)
						{
							continue;
						}

						this.LoadFolderNavigationReqursive(fld, fld.Children, listId, reqursive, clientContext, cancellationToken);
					}
				}
			}
		}

		/// <summary>
		/// Delegates entirely to SPNavigationListFolderService; the client-context path above is
		/// not used.
		/// </summary>
		public bool ListHasFolders(ISPNavigationElement spNavigation, CancellationToken cancellationToken)
		{
			return this.SPNavigationListFolderService.CanGetNavigationFromList(spNavigation, cancellationToken);
		}
        #endregion public methods...

        #region private methods...
        /// <summary>
        /// Resolves any URL under a web, such as a page URL, to the web that contains it. It strips
        /// the fragment and query, checks that the host is SharePoint, then tries the full URL and
        /// ever shorter parent URLs until GetWebInfo succeeds. If the non-prompting pass finds
        /// nothing, it retries once with promptForCredentials true, and that pass never recurses
        /// again. If the host check returns false, no URL is tried and null is returned.
        /// </summary>
        private ISPNavigationElement LoadWebNodeInternal(Uri elementUri, CancellationToken cancellationToken, bool promptForCredentials = false)
        {
            ISPNavigationElement root = null;

            string webUrl = elementUri.OriginalString;

            if (webUrl.Contains("#"))
            {
                webUrl = webUrl.Remove(webUrl.IndexOf("#"), webUrl.Length - webUrl.IndexOf("#"));
            }

			if (webUrl.Contains("?"))
			{
				webUrl = webUrl.Remove(webUrl.IndexOf("?"), webUrl.Length - webUrl.IndexOf("?"));
			}

            Uri uri = new Uri(webUrl, UriKind.RelativeOrAbsolute);

			List<string> uriSegnments = new List<string>(uri.Segments);
			uriSegnments.Add("/");

            // No retries: each candidate URL is tried once, and a failure moves on to the next
            // shorter one.
            SxDataServiceRequestOptions opt = new SxDataServiceRequestOptions()
            {
                CancellationToken = cancellationToken,
                Interactive = promptForCredentials,
                MaxRetryCount = 0,
                Preauthenticate = true,
                UserLanguages = ServiceLocator.Current.GetInstance<ILocalizationService>().UserLanguages
            };

            // Stays null when the host check throws. The test below treats null like true, so the
            // URL walk still runs; only a definite false skips it.
            bool? hostIsSharePoint = null;

            try
            {
                string hostUrl = uri.GetLeftPart(UriPartial.Authority);

                bool isSpSite = this.DataService.IsSharePointWeb(new WebServiceContract(hostUrl), hostUrl, cancellationToken);

                if (isSpSite)
                {
                    // Only creates and disposes a client context for the host URL with these
                    // options; nothing is read from it.
                    using (var ctx = this.DataService.ConnectionManager.CreateClientContext(new SharePoint.Net.SpConnectionRequest(hostUrl, opt.UserLanguages, cancellationToken, opt.Preauthenticate, opt.Interactive)))
                    {
                        ;
                    }
                }
                else
                {
                    opt.Interactive = false;
                }

                hostIsSharePoint = isSpSite;
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }

			if (hostIsSharePoint != false)
			{
				for (int i = uriSegnments.Count - 1; i > -1; i--)
				{
					try
					{
						if (uriSegnments[i] != "/")
						{
							webUrl = webUrl.Remove(webUrl.LastIndexOf(uriSegnments[i]), uriSegnments[i].Length);
						}

                        string webUrlToCheck = webUrl;

                        // Only the copy loses its trailing slash, so webUrl still ends in "/" and
                        // the next segment, such as "a/", can be removed whole.
                        if (webUrlToCheck.EndsWith("/"))
                        {
                            webUrlToCheck = webUrlToCheck.Remove(webUrlToCheck.Length - 1, 1);
                        }
						
                        using (var ctx = this.DataService.ConnectionManager.CreateClientContext(new SharePoint.Net.SpConnectionRequest(webUrlToCheck, opt.UserLanguages, cancellationToken, opt.Preauthenticate, opt.Interactive)))
                        {
                            SxWebInfo webInfo = this.DataService.GetWebInfo(webUrlToCheck, opt);

                            // The URL returned by WebUrlFromPageUrlDirect for the context URL
                            // replaces the one GetWebInfo reported, so root.Url and its
                            // WebServiceContract use the resolved web URL.
                            Uri webServerRelativeUrl = Microsoft.SharePoint.Client.Web.WebUrlFromPageUrlDirect(ctx, new Uri(ctx.Url));

                            webInfo.Url = webServerRelativeUrl.ToString();

                            root = new SPNavigationElement();
                            root.Type = SPNavigationElementType.Web;
                            root.Url = webInfo.Url;
                            root.WebServiceContract = new WebServiceContract(webInfo.Url);
                            root.DisplayName = webInfo.Title;
                            root.BaseTemplate = webInfo.WebTemplate;
                            root.InternalName = webInfo.Id.ToString();
                        }

						// The first URL that yields a web ends the walk, so the deepest matching
						// web wins.
						if (root != null)
						{
							break;
						}
					}
					catch (Exception ex)
					{
						// A failed candidate is logged at Medium priority, and the walk continues
						// with the next shorter URL.
						root = null;
                        Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Medium);
					}
				}

				// The second pass runs on the same URL with credential prompting allowed, and its
				// result is returned even if it is null.
				if ((root == null) && (!promptForCredentials))
				{
					root = this.LoadWebNodeInternal(elementUri, cancellationToken, true);
				}
			}

			return root;
        }
        #endregion private methods...

		#region navigation using sx...
        /// <summary>
        /// Fetches the web at spWebNavigationElement.Url with its lists, subwebs, followed sites
        /// and groups, and Quick Launch and SharxX navigation as requested, then converts it with
        /// ParseSxNavigation. On failure, if retryCounter is below 3 and
        /// WebServiceLocator.TryHandleServiceException accepts the error for the element's
        /// contract, the call repeats with the counter raised by one. GetWeb therefore runs at most
        /// four times, with counters 0, 1, 2 and 3, before the error is rethrown.
        /// </summary>
        private ISPNavigationElementCollection GetWebNavigationUsingSx(
            ISPNavigationElement spWebNavigationElement,
            bool resolveSharxXNavigation,
            bool resolveQuickLaunchNavigation,
            bool resolveListsWhenQuickLaunchIsDisabledOrEmpty,
            bool resolveSubwebsWhenQuickLaunchIsDisabledOrEmpty,
            CancellationToken cancellationToken,
            int retryCounter = 0)
        {
            try
            {
                var requestOptions = new SxDataServiceRequestOptions()
                {
                    Interactive = true,
                    MaxRetryCount = 3,
                    Preauthenticate = true,
                    UserLanguages = ServiceLocator.Current.GetInstance<ILocalizationService>().UserLanguages,
                    CancellationToken = cancellationToken
                };

                var navigationOptions = new SxNavigationOptions()
                {
                    GroupNavigationElements = false,
                    IncludeSiteContentsToQuickLaunchNavigation = false,
                    IncludeSiteContentsToSharxXNavigation = false,
                    LoadFollowingGroups = true,
                    LoadFollowingSites = true,
                    LoadListsAndLibraries = true,
                    LoadQuickLaunchNavigation = resolveQuickLaunchNavigation,
                    LoadSharxXNavigation = resolveSharxXNavigation,
                    LoadSubwebs = true
                };

                SxWeb sxWeb = this.DataService.GetWeb(spWebNavigationElement.Url, navigationOptions, requestOptions);

                ISPNavigationElementCollection nav = this.ParseSxNavigation(sxWeb);

                return nav;
            }
            catch (Exception ex)
            {
                if (retryCounter < 3 && this.WebServiceLocator.TryHandleServiceException(spWebNavigationElement.WebServiceContract, ex))
                {
                    return this.GetWebNavigationUsingSx(spWebNavigationElement, resolveSharxXNavigation, resolveQuickLaunchNavigation, resolveListsWhenQuickLaunchIsDisabledOrEmpty, resolveSubwebsWhenQuickLaunchIsDisabledOrEmpty, cancellationToken, retryCounter + 1);
                }

                throw ex;
            }
        }

        /// <summary>
        /// Returns an empty collection when the web has no navigation nodes. Otherwise
        /// ParseSxNavigationNodeCollection fills it with the top-level nodes and their subtrees.
        /// </summary>
        private ISPNavigationElementCollection ParseSxNavigation(SxWeb sxWeb)
        {
			SPNavigationElementCollection spNavigationNodeCollection = new SPNavigationElementCollection();

            if (sxWeb.Navigation != null && sxWeb.Navigation.Count > 0)
            {
                this.ParseSxNavigationNodeCollection(sxWeb, sxWeb.Navigation, spNavigationNodeCollection);
            }

            return spNavigationNodeCollection;
        }

        /// <summary>
        /// Adds each converted node to spNodes and recurses into its children, creating the child
        /// collection the first time it is needed. A node that ParseSxNavigationNode drops
        /// (excluded, hidden or system list) is skipped together with its whole subtree.
        /// </summary>
        private ISPNavigationElementCollection ParseSxNavigationNodeCollection(SxWeb sxWeb, SxNavigationNodeCollection sxNodes, ISPNavigationElementCollection spNodes)
        {
			SPNavigationElementCollection children = new SPNavigationElementCollection();

            foreach (SxNavigationNode sxNode in sxNodes)
            {
                ISPNavigationElement spNode = this.ParseSxNavigationNode(sxWeb, sxNode);

                if (spNode != null)
                {
                    spNodes.Add((SPNavigationElement)spNode);

                    if (sxNode.Children != null && sxNode.Children.Count > 0)
                    {
                        if (spNode.Children == null)
                        {
                            spNode.Children = new SPNavigationElementCollection();
                        }

                        this.ParseSxNavigationNodeCollection(sxWeb, sxNode.Children, spNode.Children);
                    }
                }
            }

            return children;
        }

        /// <summary>
        /// Converts one Sx node to an element, or returns null to drop it. The type comes from
        /// comparing the node's type string with enum member names, so an unknown string yields
        /// None. List and Folder nodes are checked against the web's list info: no info turns the
        /// node into a plain Link, a hidden or system list drops it, and otherwise the list's
        /// names, template, base type and current folder URL replace the node's values.
        /// </summary>
        private ISPNavigationElement ParseSxNavigationNode(SxWeb sxWeb, SxNavigationNode sxNode)
        {
			SPNavigationElement element = new SPNavigationElement();
            element.DisplayName = sxNode.Title;

			// Titles are lowercased before the lookup, and a node without a title is never
			// excluded.
			if (this.Exclusions != null && element.DisplayName != null && this.Exclusions.Contains(element.DisplayName.ToLower()))
			{
				return null;
			}

            switch (sxNode.Type)
            {
                case nameof(SPNavigationElementType.Web):
                    {
                        element.Type = SPNavigationElementType.Web;
                        break;
                    }

                case nameof(SPNavigationElementType.Link):
                    {
                        // the followed sites and recent documents links are the nodes the explorer expands and opens under these types
                        element.Type = sxNode.ClientType == SPNavigationElement.ClientTypes.Followed ? SPNavigationElementType.Follows
                            : sxNode.ClientType == SPNavigationElement.ClientTypes.RecentDocuments ? SPNavigationElementType.AllItems : SPNavigationElementType.Link;
                        break;
                    }

                case nameof(SPNavigationElementType.List):
                    {
                        element.Type = SPNavigationElementType.List;
                        break;
                    }

                case nameof(SPNavigationElementType.Folder):
                    {
                        element.Type = SPNavigationElementType.Folder;
                        break;
                    }

                default:
                    {
                        element.Type = SPNavigationElementType.None;
                        break;
                    }
            }

            element.ClientType = sxNode.ClientType;
            element.Url = sxNode.Url;
            element.WebName = sxWeb.Info.Title;
            // The service contract points at the web that returned the navigation, not at the
            // node's own URL.
            element.WebServiceContract = new WebServiceContract(sxWeb.Info.Url);

            if (element.Type == SPNavigationElementType.List || element.Type == SPNavigationElementType.Folder)
            {
                SxListInfo listInfo = sxWeb.GetListOrLinkedListInfo(sxNode.ServerRelativeUrl);

                if (listInfo == null)
                {
                    element.Type = SPNavigationElementType.Link;
                }
                else
                {
                    if (listInfo.Hidden || listInfo.IsSystemList)
                    {
                        return null;
                    }

					element.InternalName = listInfo.InternalName; 
					element.ListName = listInfo.DisplayName;
					element.RootFolderUrl = listInfo.RootFolderUrl;
					element.BaseTemplate = listInfo.BaseTemplate;
					element.BaseType = listInfo.BaseType;
                    element.Url = listInfo.CurrentFolderUrl;

                    if(listInfo.IsMailLibrary)
					{
						element.ClientType = SPNavigationElement.ClientTypes.MailLibrary;
					}
                }
            }

            // Runs after the list check, so a List or Folder turned into a Link is not looked up
            // here. A web with no matching info gets no template or id.
            if (element.Type == SPNavigationElementType.Web)
            {
                SxWebInfo webInfo = sxWeb.GetSubWebOrLinkedWebInfo(sxNode.Url);

                if (webInfo != null)
                {
					element.BaseTemplate = webInfo.WebTemplate;
					element.InternalName = webInfo.Id.ToString();
				}
            }

            return element;
        }
		#endregion navigation using sx...
    }
}
