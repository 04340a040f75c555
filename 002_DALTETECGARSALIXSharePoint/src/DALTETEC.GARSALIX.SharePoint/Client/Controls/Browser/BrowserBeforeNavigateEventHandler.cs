namespace DALTETEC.GARSALIX.SharePoint.Client.Controls.Browser
{
    /// <summary>
    /// Handles the BeforeNavigate2 event of a <see cref="BrowserBase"/>: the arguments of the ActiveX event
    /// (DWebBrowserEvents2::BeforeNavigate2), preceded by the raising control and the parent of the navigating frame
    /// (null for the top-level window). Set <paramref name="Cancel"/> to true to cancel the navigation.
    /// </summary>
    public delegate void BrowserBeforeNavigateEventHandler(object sender, object parent, object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel);
}
