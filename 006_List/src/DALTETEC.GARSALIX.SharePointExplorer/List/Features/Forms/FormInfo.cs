/*
 * Holds what is needed to open a list form page (new, upload, edit, display, check-in) and turns
 * it into a relative or service-based URL. A constructor either takes every value explicitly or
 * copies them from a list: its forms URL, its document-library flag, its root folder URL, its web
 * service contract and its server version. BuildUrl and BuildUrlPROT then switch on Type to choose
 * the page and query string, and both append every entry of UrlParameters. EncodeUrlParam does the
 * escaping for both builders.
 */
using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms
{
    public class FormInfo
    {
        #region Fields

        /// <summary>
        /// Names of the query parameters for the item id and the return page.
        /// </summary>
        internal const string ID_PARAMETER_NAME = "ID";
        internal const string SOURCE_PARAMETER_NAME = "Source";

        /// <summary>
        /// Holds whatever a constructor or caller assigns to SourceUrl. The SourceUrl getter does
        /// not read it.
        /// </summary>
        private string sourceUrl;

        // default template naming
        public string NEW_FORM_NAME = "NewForm.aspx";
        /// <summary>
        /// These page names are public instance fields, so a caller can change them on one FormInfo
        /// before building its URL without affecting other instances.
        /// </summary>
        public string UPLOAD_FORM_NAME = "Upload.aspx";
        public string EDIT_FORM_NAME = "EditForm.aspx";
        public string DISPAY_FORM_NAME = "DispForm.aspx";
        public string CHECKIN_FORM_NAME = "CheckIn.aspx";

        #endregion

        #region Contructors

        public FormInfo()
        {
            // Starts with an empty parameter dictionary, so both builders can enumerate it without
            // a null check.
            this.UrlParameters = new Dictionary<string, string>();
        }

        /// <summary>
        /// The parameters dictionary is stored as given. It must not be null, because both builders
        /// enumerate UrlParameters.
        /// </summary>
        public FormInfo(FormType type, string itemId, string formsUrl, string sourceUrl, Dictionary<string, string> parameters, DALTETEC.GARSALIX.SharePoint.IWebServiceContract webServiceContract, System.Version sharePointVersion)
        {
            this.Type = type;
            this.ItemId = itemId;
            this.FormsUrl = formsUrl;
            this.SourceUrl = sourceUrl;
            this.UrlParameters = parameters;
            this.WebServiceContract = webServiceContract;
            this.SharePointVersion = sharePointVersion;
        }

        /// <summary>
        /// Leaves Type at its default and RootFolderUrl null. A New form built from this instance
        /// therefore gets an empty RootFolder value, since EncodeUrlParam turns null into an empty
        /// string.
        /// </summary>
        public FormInfo(DALTETEC.GARSALIX.SharePoint.Client.ISPList spList)
        {
            this.UrlParameters = new Dictionary<string, string>();

            this.FormsUrl = spList.FormsUrl;
            this.SourceUrl = BuildSourceUrlFromListImageUrl(spList);
            this.IsDocumentLibraryForm = spList.IsDocumentLibrary;
            this.WebServiceContract = spList.NavigationModel.WebServiceContract;
            this.SharePointVersion = spList.ServerSettings.ServerVersion;
        }

        /// <summary>
        /// Also copies the navigation model URL as the root folder, which the New form case needs.
        /// </summary>
        public FormInfo(DALTETEC.GARSALIX.SharePoint.Client.ISPList spList, FormType type)
        {
            this.UrlParameters = new Dictionary<string, string>();

            this.Type = type;
            this.FormsUrl = spList.FormsUrl;
            this.SourceUrl = BuildSourceUrlFromListImageUrl(spList);
            this.IsDocumentLibraryForm = spList.IsDocumentLibrary;
            this.RootFolderUrl = spList.NavigationModel.Url;
            this.WebServiceContract = spList.NavigationModel.WebServiceContract;
            this.SharePointVersion = spList.ServerSettings.ServerVersion;
        }

        /// <summary>
        /// Same as the list-and-type constructor, plus the item id needed by the edit, display and
        /// upload check-in pages.
        /// </summary>
        public FormInfo(DALTETEC.GARSALIX.SharePoint.Client.ISPList spList, FormType type, string itemId)
        {
            this.UrlParameters = new Dictionary<string, string>();

            this.Type = type;
            this.ItemId = itemId;
            this.FormsUrl = spList.FormsUrl;
            this.SourceUrl = BuildSourceUrlFromListImageUrl(spList);
            this.IsDocumentLibraryForm = spList.IsDocumentLibrary;
            this.RootFolderUrl = spList.NavigationModel.Url;
            this.WebServiceContract = spList.NavigationModel.WebServiceContract;
            this.SharePointVersion = spList.ServerSettings.ServerVersion;
        }

        /// <summary>
        /// Joins the parent web URL and the list image URL, collapses every double slash into one,
        /// and then URL-encodes the result. If any step throws, it falls back to the raw, unencoded
        /// image URL.
        /// </summary>
        private string BuildSourceUrlFromListImageUrl(DALTETEC.GARSALIX.SharePoint.Client.ISPList spList)
        {
            string newSourceUrl = string.Empty;

            try
            {
                // With a parent web URL of "/sites/a/" and an image URL of "/img/x.png", the join
                // gives "/sites/a//img/x.png", and the next step turns that into
                // "/sites/a/img/x.png".
                newSourceUrl = spList.ParentWebUrl + spList.ImageUrl;
                newSourceUrl = newSourceUrl.Replace("//", "/");
                newSourceUrl = this.EncodeUrlParam(newSourceUrl);
            }
            catch (System.Exception)
            {
                newSourceUrl = spList.ImageUrl;
            }

            return newSourceUrl;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public FormType Type { get; set; }

        /// <summary>
        /// Gets or sets the item id.
        /// </summary>
        /// <value>The item id.</value>
        public string ItemId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is document library form.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is document library form; otherwise, <c>false</c>.
        /// </value>
        public bool IsDocumentLibraryForm { get; set; }

        /// <summary>
        /// Gets or sets the forms URL.
        /// </summary>
        /// <value>The forms URL.</value>
        public string FormsUrl { get; set; }

        /// <summary>
        /// Gets or sets the root folder URL.
        /// </summary>
        /// <value>The root folder URL.</value>
        public string RootFolderUrl { get; set; }

        /// <summary>
        /// Gets or sets the source URL.
        /// </summary>
        /// <value>The source URL.</value>
        public string SourceUrl
        {
            get
            {
                // Always returns the fixed success page and ignores the stored value. Every Source
                // parameter that BuildUrl writes is therefore the encoded form of this path,
                // whatever the constructors computed.
                return "/_layouts/success.aspx";
            }
            set { sourceUrl = value; }
        }

        /// <summary>
        /// Gets or sets the dictionary that holds the form specific parameters
        /// </summary>
        public Dictionary<string, string> UrlParameters { get; set; }

        /// <summary>
        /// Gets or sets the web service contract.
        /// </summary>
        /// <value>The web service contract.</value>
        public DALTETEC.GARSALIX.SharePoint.IWebServiceContract WebServiceContract { get; set; }

        /// <summary>
        /// Gets or sets the version of the SharePoint server.
        /// </summary>
        public System.Version SharePointVersion { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Build absolute new/edit/view/checkin/uploadcheckin form url
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// works until SP 2010
        /// </remarks>
        public string BuildUrlPROT()
        {
            // Stays null if Type matches none of the cases. Appending parameters to null in C#
            // then gives a string that starts with "&".
            string url = null;

            switch (this.Type)
            {
                case FormType.New:
                    if (this.IsDocumentLibraryForm)
                    {
                        // Document libraries use the upload page, other lists use the new-item
                        // page. Both get the encoded root folder so the new item lands in that
                        // folder.
                        url = string.Format("{0}/{1}?RootFolder={2}", this.FormsUrl, UPLOAD_FORM_NAME, this.EncodeUrlParam(this.RootFolderUrl));
                    }
                    else
                    {
                        url = string.Format("{0}/{1}?RootFolder={2}", this.FormsUrl, NEW_FORM_NAME, this.EncodeUrlParam(this.RootFolderUrl));
                    }
                    break;
                case FormType.Edit:
                    url = string.Format("{0}/{1}?ID={2}", this.FormsUrl, EDIT_FORM_NAME, this.ItemId);
                    break;
                case FormType.View:
                    url = string.Format("{0}/{1}?ID={2}", this.FormsUrl, DISPAY_FORM_NAME, this.ItemId);
                    break;
                case FormType.CheckIn:
                    // Check-in is built from the web service URL rather than the list forms URL,
                    // so WebServiceContract must be set for this case.
                    url = string.Format("{0}/_layouts/{1}", this.WebServiceContract.ServiceUrl, CHECKIN_FORM_NAME);
                    break;
                case FormType.UploadCheckIn:
                    url = string.Format("{0}/{1}?Mode=Upload&CheckInComment=&ID={2}", this.FormsUrl, EDIT_FORM_NAME, this.ItemId);
                    break;
            }

            foreach (string itemKey in this.UrlParameters.Keys)
            {
                // Keys and values are appended as they are, without encoding, so callers must pass
                // values that are already URL-safe.
                url += string.Format("&{0}={1}", itemKey, this.UrlParameters[itemKey]);
            }

            return url;
        }


        /// <summary>
        /// Same page selection as BuildUrlPROT, but every form except the display form also gets an
        /// encoded Source parameter. For example, FormsUrl "/Lists/Tasks", Type Edit and ItemId "7"
        /// give "/Lists/Tasks/EditForm.aspx?ID=7&amp;Source=%2f_layouts%2fsuccess.aspx".
        /// </summary>
        public string BuildUrl()
        {
            string url = null;

            switch (this.Type)
            {
                case FormType.New:
                    if (this.IsDocumentLibraryForm)
                    {
                        url = string.Format("{0}/{1}?RootFolder={2}&Source={3}",
                                                this.FormsUrl,
                                                UPLOAD_FORM_NAME,
                                                this.EncodeUrlParam(this.RootFolderUrl),
                                                this.EncodeUrlParam(this.SourceUrl));
                    }
                    else
                    {
                        url = string.Format("{0}/{1}?RootFolder={2}&Source={3}",
                                                this.FormsUrl,
                                                NEW_FORM_NAME,
                                                this.EncodeUrlParam(this.RootFolderUrl),
                                                this.EncodeUrlParam(this.SourceUrl));
                    }
                    break;
                case FormType.Edit:
                    url = string.Format("{0}/{1}?ID={2}&Source={3}",
                                            this.FormsUrl,
                                            EDIT_FORM_NAME,
                                            this.ItemId,
                                            this.EncodeUrlParam(this.SourceUrl));
                    break;
                case FormType.View:
                    // The display form gets no Source parameter, unlike the other pages this
                    // method builds.
                    url = string.Format("{0}/{1}?ID={2}", this.FormsUrl, DISPAY_FORM_NAME, this.ItemId);
                    break;
                case FormType.CheckIn:
                    url = string.Format("{0}/_layouts/{1}?Source={2}",
                                            this.WebServiceContract.ServiceUrl,
                                            CHECKIN_FORM_NAME,
                                            this.EncodeUrlParam(this.SourceUrl));
                    break;
                case FormType.UploadCheckIn:
                    // Opens the edit page in upload mode with an empty check-in comment.
                    url = string.Format("{0}/{1}?Mode=Upload&CheckInComment=&ID={2}&Source={3}",
                                            this.FormsUrl,
                                            EDIT_FORM_NAME,
                                            this.ItemId,
                                            this.EncodeUrlParam(this.SourceUrl));
                    break;
            }

            foreach (string itemKey in this.UrlParameters.Keys)
            {
                url += string.Format("&{0}={1}", itemKey, this.UrlParameters[itemKey]);
            }

            return url;
        }
        #endregion

        /// <summary>
        /// Returns an empty string for null, empty or whitespace input instead of passing it to
        /// HttpUtility.UrlEncode. Otherwise it returns the encoded text, with slashes written as
        /// %2f and spaces as +.
        /// </summary>
        internal string EncodeUrlParam(string param)
        {
            string result = string.Empty;

            if (!string.IsNullOrWhiteSpace(param))
            {
                result = System.Web.HttpUtility.UrlEncode(param);
            }

            return result;
        }
    }
}
