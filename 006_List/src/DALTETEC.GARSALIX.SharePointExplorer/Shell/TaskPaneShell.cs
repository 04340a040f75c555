/*
 * Task pane shell. View holds the full type name of TaskPaneShellContextPanel, and CreateView
 * returns a new panel on every call.
 */
using System.Windows;
using DALTETEC.GARSALIX.Outlook.TaskPane;

namespace DALTETEC.GARSALIX.SharePointExplorer.Shell
{
    public sealed class TaskPaneShell : ITaskPaneShell
    {
        public TaskPaneShell()
        {
            this.View = typeof(TaskPaneShellContextPanel).FullName;
        }

        public object View { get; private set; }

        public System.Windows.UIElement CreateView()
        {
            return new TaskPaneShellContextPanel();
        }
    }
}
