/*
 * Supplies the Outlook task pane's content: View holds the full type name of TaskPaneView as an
 * identifier, and CreateView returns a new TaskPaneView on every call.
 */
using DALTETEC.GARSALIX.Outlook.TaskPane;
using DALTETEC.GARSALIX.SharePointExplorer.Views;
using System.Windows;

namespace DALTETEC.GARSALIX.SharePointExplorer.Outlook
{
    public class TaskPaneShell : ITaskPaneShell
    {
        public TaskPaneShell()
        {
            this.View = typeof(TaskPaneView).FullName;
        }

        public object View { get; private set; }

        public UIElement CreateView()
        {
            return new TaskPaneView();
        }
    }
}
