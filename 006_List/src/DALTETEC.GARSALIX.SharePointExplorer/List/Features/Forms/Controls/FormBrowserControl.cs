using DALTETEC.GARSALIX.SharePoint.Client.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms.Controls
{
    /// <summary>
    /// The browser a <see cref="FormBrowserHost"/> holds.
    /// </summary>
    public class FormBrowserControl : BrowserBase
    {
    }
}
