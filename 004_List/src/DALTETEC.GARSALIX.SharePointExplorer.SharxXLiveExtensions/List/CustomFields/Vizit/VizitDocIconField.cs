using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using DALTETEC.GARSALIX.SharePoint;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using System.Net;
using System.Threading;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.Vizit {
    public class VizitDocIconField : CustomFieldBase {
        /// <summary>
        /// Caches the installation probe result per service URL. The cache is shared by all lists
        /// and instances, including false results, and nothing here ever removes an entry.
        /// </summary>
        private static Dictionary<string, bool> checkedUrls = new Dictionary<string, bool>();
        private static object syncLock = new object();

        public VizitDocIconField(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField) {

            this.TypeName = CustomFieldTypeNames.VizitDocIconField;
        }

        /// <summary>
        /// Checks if the passed field is a VizitDocIcon field.
        /// </summary>
        /// <param name="spList">The list to check if there is a field belonging to this list.</param>
        /// <param name="xmlField">The XmlField of the list you want to know if its a VizitDocIcon field.</param>
        /// <returns>True if the field is a VizitDocIcon field otherwise false.</returns>
        public static bool CheckIfFieldIsVizitDocIconField(IWebServiceLocator webServiceLocator, ISPList spList, XmlNode xmlField) {
            bool ret = false;

            var staticNameAttribute = xmlField.Attributes["StaticName"];

            if (staticNameAttribute != null) {
                var value = staticNameAttribute.Value;

                // Only the DocIcon column can become this field. Any other column returns false
                // without a network request.
                if (value.Equals("DocIcon", StringComparison.InvariantCultureIgnoreCase)) {
                    // The lock is held during the HTTP probe. Concurrent checks for any site wait
                    // until that probe finishes or times out.
                    lock (syncLock) {

                        if (checkedUrls.ContainsKey(spList.NavigationModel.WebServiceContract.ServiceUrl)) {
                            ret = checkedUrls[spList.NavigationModel.WebServiceContract.ServiceUrl];
                        } else {
                            ret = CheckIfVizitIsInstalled(webServiceLocator, spList);
                            if (!checkedUrls.ContainsKey(spList.NavigationModel.WebServiceContract.ServiceUrl)) {
                                checkedUrls.Add(spList.NavigationModel.WebServiceContract.ServiceUrl, ret);
                            }
                        }
                    }
                }
            }

            return ret;
        }

        public static bool CheckIfVizitIsInstalled(IWebServiceLocator webServiceLocator, ISPList spList) {

            bool installed = false;
            HttpWebResponse response = null;
            try {

                // The Settings resource is used only to detect the endpoint. A HEAD request
                // transfers no body.
                var settingsResourceUrl = spList.LayoutsFolderUrl + "/Vizit/Vizit.Core/Endpoints/ResourceEndpoint.ashx?op=Settings";

                var settingsRequest = webServiceLocator.GetWebRequest(spList.NavigationModel.WebServiceContract, settingsResourceUrl, new CancellationTokenSource().Token, true, true) as HttpWebRequest;

                settingsRequest.Method = "HEAD";
                // The timeout is in milliseconds. A timeout raises a WebException with no
                // response, which counts as not installed.
                settingsRequest.Timeout = 1000;

                response = settingsRequest.GetResponse() as HttpWebResponse;

            } catch (WebException webEx) {
                // Error statuses such as 404 still carry a response. It is kept so it can be
                // closed in the finally block.
                response = webEx.Response as HttpWebResponse;
            }

            try {
                // Only 200 with a positive Content-Length counts as installed. An unknown length
                // is reported as -1 and so fails the check.
                if (response != null && response.StatusCode == HttpStatusCode.OK && response.ContentLength > 0) {
                    installed = true;
                }

            } finally {
                if (response != null) {
                    response.Close();
                }
            }

            return installed;
        }


        /// <summary>
        /// Defines what to return as display value.
        /// </summary>
        /// <param name="spList">The list provides the field.</param>
        /// <param name="spView">The view provides the field.</param>
        /// <param name="spItem">The item that provides the field value.</param>
        /// <param name="rawValue">The raw value to get from.</param>
        /// <returns>The display value.</returns>
        public override object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue) {

            // Any failure while building the value yields null instead of an exception.
            VizitDocIconFieldCellDisplayValue result = null;

            try {
                var cellImageResource = spItem.DocIconResource;
                var cellImageOverlayResource = spItem.DocIconOverlayResource;
                var cellTooltipText = spItem.Title;
                var thumbnailUri = string.Empty;
                var viewerUri = string.Empty;


                // Thumbnail and viewer URLs are built only for files in document libraries.
                // Folders and items in other lists get empty strings.
                if (spList.IsDocumentLibrary && !spItem.IsFolder) {

                    var imageEndpointUrl = "{0}/Vizit/Vizit.Core/endpoints/documentendpoint.ashx?op=Render";
                    var imageBaseUrl = string.Format(imageEndpointUrl, spList.LayoutsFolderUrl);

                    int width = 600;
                    int height = 600;

                    var boundingbox = "&boundingBox={0}\"width\":{1},\"height\":{2}{3}";
                    // The braces are passed as format arguments because literal braces in the
                    // format string would need escaping. The result is
                    // &boundingBox={"width":600,"height":600}.
                    var boundingboxParam = string.Format(boundingbox, '{', width, height, '}');
                    var padResultParam = "&padResult=false";
                    var isThumbParam = "&isThumb=true";
                    var cacheResultParam = "&cacheResult=true";
                    // The inner doc object is already percent-encoded in this template. Only the
                    // document URL is encoded separately below.
                    var pageRefBase = "&pageRef={0}\"doc\":%7B%22url%22%3A%22{1}%22%7D,\"page\":0{2}";
                    var docUri = new Uri(new Uri(spList.ParentWebUrl), "/" + spItem.FileRef).ToString();
                    var escapedDocUri = System.Web.HttpUtility.UrlEncode(docUri);
                    var pageRefParam = string.Format(pageRefBase, '{', escapedDocUri, '}');
                    var randomParam = "&rand=0.9604186330276743";
                    thumbnailUri = imageBaseUrl + boundingboxParam + padResultParam + isThumbParam + cacheResultParam + pageRefParam + randomParam;

                    var viewerUrl = "{0}/Vizit/external.aspx?";
                    var viewerBaseUrl = string.Format(viewerUrl, spList.LayoutsFolderUrl);

                    // The viewer is addressed by the list id and the item id, not by the file URL.
                    viewerUri = viewerBaseUrl + "docRef={\"list\":\"" + spList.Id.ToString() + "\",\"item\":" + spItem.Id + "}&Mode=Display&{ essential: { width: " + 200 + ", height: " + 300 + ", displayMode: 'FitPage', bottomBar: { leftActions: [], rightActions: [] }, sidebarActions: [ 'ToggleSearchTerm' ] }";
                }

                result = new VizitDocIconFieldCellDisplayValue() {
                    CellImageResource = cellImageResource,
                    CellImageOverlayResource = cellImageOverlayResource,
                    CellTooltipText = cellTooltipText,
                    ThumbnailImageUrl = thumbnailUri,
                    ViewerUrl = viewerUri
                };

            } catch {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Defines what to return as display value to group items by this fields value.
        /// </summary>
        /// <param name="spList">The list provides the field.</param>
        /// <param name="spView">The view provides the field.</param>
        /// <param name="spItem">The item that provides the field value.</param>
        /// <param name="rawValue">The raw value to get from.</param>
        /// <returns>The display value.</returns>
        public override object GetGroupDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue) {
            return base.GetGroupDisplayValue(spList, spView, spItem, rawValue);
        }

        /// <summary>
        /// Defines what to return as display value in the filter user interface.
        /// </summary>
        /// <param name="spList">The list provides the field.</param>
        /// <param name="spView">The view provides the field.</param>
        /// <param name="spItem">The item that provides the field value.</param>
        /// <param name="rawValue">The raw value to get from.</param>
        /// <returns>The display value.</returns>
        public override object GetFilterDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue) {
            return base.GetFilterDisplayValue(spList, spView, spItem, rawValue);
        }
    }
}
