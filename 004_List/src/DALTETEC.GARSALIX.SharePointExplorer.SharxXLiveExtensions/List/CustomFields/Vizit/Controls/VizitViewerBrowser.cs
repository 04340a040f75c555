using DALTETEC.GARSALIX.SharePoint.Client.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.Vizit.Controls
{
    /// <summary>
    /// Browser used to show the viewer.
    /// </summary>
    public sealed class VizitViewerBrowser : BrowserBase
    {
        
        #region constructors and destructors
        /// <summary>
        /// Initializes a new instance of the <see cref="VizitViewerBrowser"/> class.
        /// </summary>
        public VizitViewerBrowser()
        {
        }
        #endregion

    }
}
