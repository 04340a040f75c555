/*
 * Exposes the full type names of the form, preview and info panes as string keys, computed once
 * from the types so they follow any rename.
 */
using DALTETEC.GARSALIX.Infrastructure.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.Workspace.Controls
{
    public static class TaskPaneViewNames
    {
        public static readonly string FormPane = typeof(FormPane).FullName;
        public static readonly string PreviewPane = typeof(PreviewPane).FullName;
        public static readonly string InfoPane = typeof(InfoPane).FullName;
    }
}
