using DALTETEC.GARSALIX.SharePoint.Client.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms.Controls
{
    /// <summary>
    /// The browser that shows a SharePoint list form inside a <see cref="FormBrowserHost"/>.
    /// </summary>
    public class FormBrowserControl : BrowserBase
    {
        public FormBrowserControl()
        {
            this.AllowWebBrowserDrop = false;
            this.ScriptErrorsSuppressed = true;
        }
    }
}
