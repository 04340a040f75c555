/*
 * Maps a navigation tree item to its icon for WPF bindings. The item's element type, and for sites
 * and lists its BaseTemplate, picks an image file name under the assembly's Assets/Images pack
 * URI. Values that are not navigation items get the favorite icon, and any exception while
 * inspecting the element gives the blank icon. The chosen URI is then looked up in a static cache
 * shared by all converter instances, so each image is built into a BitmapImage once and the same
 * object is returned afterwards.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.Converters
{
    public class NavigationIconConverter : IValueConverter
    {
        #region Private Members

        /// <summary>
        /// Keyed by the full pack URI string; entries are added and never removed.
        /// </summary>
        static Dictionary<string, BitmapImage> cache = new Dictionary<string, BitmapImage>();

        #endregion

        #region Public Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BitmapImage cachedImage = null;
            Uri imageUri = null;
            var imagesBaseUri = "pack://application:,,,/DALTETEC.GARSALIX.SharePointExplorer;component/Assets/Images/";

            var navigationViewModel = value as NavigationItemViewModel;
            // Anything other than a NavigationItemViewModel, including null, gets favorite.png.
            if (navigationViewModel == null)
            {
                imageUri = new Uri(imagesBaseUri + "favorite.png");
            }
            else
            {
                var model = navigationViewModel.SPNavigationElement;
                // An exception here, such as one from a null SPNavigationElement, falls back to
                // itblank.png.
                try
                {
                    // Element types not listed below leave imageUri null, and the converter then
                    // returns null.
                    switch (model.Type)
                    {
                        case SPNavigationElementType.Site:
                            // Sites whose BaseTemplate matches either of these two names, ignoring
                            // case, get the OneDrive icon; all other sites, including those with a
                            // null BaseTemplate, get the SharePoint icon.
                            if ((model.BaseTemplate != null && model.BaseTemplate.Equals("SPSPERS", StringComparison.InvariantCultureIgnoreCase)) ||
                                (model.BaseTemplate != null && model.BaseTemplate.Equals("SPSMSITEHOST", StringComparison.InvariantCultureIgnoreCase)))
                            {
                                imageUri = new Uri(imagesBaseUri + "onedrive16.png");
                            }
                            else
                            {
                                imageUri = new Uri(imagesBaseUri + "sharepointfoundation16.png");
                            }
                            break;
                        case SPNavigationElementType.List:
                            string imageName = string.Empty;
                            GetListIcon(model, out imageName);
                            imageUri = new Uri(imagesBaseUri + imageName);
                            break;
                        case SPNavigationElementType.NavigationUrl:
                            imageUri = new Uri(imagesBaseUri + "link.png");
                            break;
                        case SPNavigationElementType.SiteGroup:
                            imageUri = new Uri(imagesBaseUri + "folder.gif");
                            break;
                        case SPNavigationElementType.Link:
                            imageUri = new Uri(imagesBaseUri + "link.png");
                            break;
                    }
                }
                catch
                {
                    imageUri = new Uri(imagesBaseUri + "itblank.png");
                }
            }

            // Failures while building or caching the image are swallowed so the binding never sees
            // an exception; nothing is cached in that case, so the next call for the same URI
            // tries again.
            try
            {
                if (imageUri != null)
                {
                    var uriKey = imageUri.ToString();
                    // A cache hit returns the same BitmapImage object to every binding that asks
                    // for that URI.
                    if (cache.ContainsKey(uriKey))
                    {
                        cachedImage = cache[uriKey];
                    }
                    else
                    {
                        // BeginInit and EndInit bracket the UriSource assignment, and the image is
                        // added to the cache only after EndInit succeeds.
                        cachedImage = new BitmapImage();
                        cachedImage.BeginInit();
                        cachedImage.UriSource = imageUri;
                        cachedImage.EndInit();
                        cache.Add(uriKey, cachedImage);
                    }
                }
            }
            catch
            { }

            return cachedImage;
        }

        /// <summary>
        /// Only one-way bindings are supported; converting back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Starts from itgen.png and parses BaseTemplate as an SPListType name or number,
        /// case-sensitively. For example, "Issues" gives itissue.png, while "issues" or null fails
        /// to parse and leaves the enum's zero value; that value gets whichever case below matches
        /// it, or itgen.png when none does.
        /// </summary>
        private void GetListIcon(ISPNavigationElement navigationElement, out string imageName)
        {
            imageName = "itgen.png";
            SPListType spListType = SPListType.Generic;
            Enum.TryParse<SPListType>(navigationElement.BaseTemplate, out spListType);
            // Several types share one icon: Tasks and TasksWithTimelineAndHierarchy both use
            // ittask.png, DocumentLibrary and MySiteDocumentLibrary use itdl.png, and
            // WebPageLibrary and WordPublish use itwp.png.
            switch (spListType)
            {
                case SPListType.Generic:
                    imageName = "itgen.png";
                    break;
                case SPListType.DocumentLibrary:
                    imageName = "itdl.png";
                    break;
                case SPListType.Survey:
                    imageName = "itsurvey.png";
                    break;
                case SPListType.Links:
                    imageName = "itlink.png";
                    break;
                case SPListType.Announcements:
                    imageName = "itann.png";
                    break;
                case SPListType.Contacts:
                    imageName = "itcontct.png";
                    break;
                case SPListType.Events:
                    imageName = "itevent.png";
                    break;
                case SPListType.Tasks:
                    imageName = "ittask.png";
                    break;
                case SPListType.DiscussionBoard:
                    imageName = "itdisc.png";
                    break;
                case SPListType.PictureLibrary:
                    imageName = "itil.png";
                    break;
                case SPListType.WebPageLibrary:
                    imageName = "itwp.png";
                    break;
                case SPListType.DataConnectionLibrary:
                    imageName = "itdcl.png";
                    break;
                case SPListType.WorkflowHistory:
                    imageName = "itwfh.png";
                    break;
                case SPListType.GanttTasks:
                    imageName = "itgantt.png";
                    break;
                case SPListType.TasksWithTimelineAndHierarchy:
                    imageName = "ittask.png";
                    break;
                case SPListType.MeetingAgenda:
                    imageName = "itagnda.png";
                    break;
                case SPListType.MeetingDecision:
                    imageName = "itdecis.png";
                    break;
                case SPListType.MeetingObjective:
                    imageName = "itobject.png";
                    break;
                case SPListType.MeetingThingsToBring:
                    imageName = "itthgbrg.png";
                    break;
                case SPListType.Circulation:
                    imageName = "itgbcirc.png";
                    break;
                case SPListType.TimeCard:
                    imageName = "itime.png";
                    break;
                case SPListType.MySiteDocumentLibrary:
                    imageName = "itdl.png";
                    break;
                case SPListType.WordPublish:
                    imageName = "itwp.png";
                    break;
                case SPListType.Issues:
                    imageName = "itissue.png";
                    break;
            }
        }

        #endregion
    }
}
