/*
 * Declares a wrapper for one Outlook explorer, exposing its owning application, window handle,
 * activation timestamp and task-pane visibility, with calls to show or hide that pane.
 */
namespace DALTETEC.GARSALIX.Outlook.Core
{
    public interface ISafeExplorer
    {
        ISafeApplication Application { get; }

        Microsoft.Office.Interop.Outlook.Explorer OutlookExplorer { get; }

        System.IntPtr OutlookExplorerHandle { get; }

        bool IsTaskPaneVisible { get; }

        int ActivationTimestamp { get; }

        void ShowTaskPane();

        void HideTaskPane();
    }
}
