/*
 * Names the SharePoint form and application pages that open as dialogs, and tests whether a
 * request URL points at one of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.DialogPages
{
    public static class DialogPageNames
    {
        public static readonly string DispForm = "DispForm.aspx";
        public static readonly string EditForm = "EditForm.aspx";
        public static readonly string User = "User.aspx";

        public static readonly string NewForm = "Newform.aspx";
        public static readonly string NewDocSet = "NewDocSet.aspx";
        public static readonly string SubNew = "SubNew.aspx";

        public static readonly string Upload = "Upload.aspx";
        public static readonly string UploadEx = "UploadEx.aspx";
        public static readonly string UploadPage = "UploadPage.aspx";
        public static readonly string CheckIn = "CheckIn.aspx";
        public static readonly string Versions = "Versions.aspx";

        public static readonly string ManageCopies = "ManageCopies.aspx";

        public static readonly string Workflow = "Workflow.aspx";

        public static readonly string External = "External";

        /// <summary>
        /// Lowercases the URL and every name, so the check ignores case, including the mixed casing
        /// of Newform.aspx. It is a substring test: a URL such as /Lists/Tasks/DISPFORM.ASPX?ID=3
        /// matches, and External matches any URL that contains that word anywhere.
        /// AlertSettings.aspx is also accepted, while User and ManageCopies are not part of the
        /// check. requestUrl must not be null, because ToLower is called on it directly.
        /// </summary>
        public static bool CheckIfUrlContainsDialogPageName(string requestUrl)
        {
            string urlCompare = requestUrl.ToLower();

            if (urlCompare.Contains(DialogPageNames.DispForm.ToLower()) ||
                urlCompare.Contains(DialogPageNames.EditForm.ToLower()) ||
                urlCompare.Contains(DialogPageNames.NewForm.ToLower()) ||
                urlCompare.Contains(DialogPageNames.NewDocSet.ToLower()) ||
                urlCompare.Contains(DialogPageNames.SubNew.ToLower()) ||
                urlCompare.Contains(DialogPageNames.Upload.ToLower()) ||
                urlCompare.Contains(DialogPageNames.UploadEx.ToLower()) ||
                urlCompare.Contains(DialogPageNames.UploadPage.ToLower()) ||
                urlCompare.Contains(DialogPageNames.CheckIn.ToLower()) ||
                urlCompare.Contains(DialogPageNames.Versions.ToLower()) ||
                urlCompare.Contains(DialogPageNames.Workflow.ToLower()) ||
                urlCompare.Contains(DialogPageNames.External.ToLower()) ||
                urlCompare.Contains("AlertSettings.aspx".ToLower()))
            {
                return true;
            }

            return false;
        }
    }
}
