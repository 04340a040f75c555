/*
 * Carries the URL of a dialog page and the list it belongs to.
 */
using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.DialogPages
{
    public class DialogPageInfo
    {
        public DialogPageInfo()
        {
        }

        public string Url { get; set; }
        public ISPList SPList { get; set; }

        /// <summary>
        /// Returns an instance with Url and SPList still unset, so callers must assign them.
        /// </summary>
        public static DialogPageInfo CreateCheckInPageInfo()
        {
            var instance = new DialogPageInfo();
            return instance;
        }
    }
}
