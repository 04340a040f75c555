/*
 * Describes a shell that exposes a view object and builds a WPF UIElement on request.
 */
using System.Windows;

namespace DALTETEC.GARSALIX.Outlook.TaskPane
{
  public interface ITaskPaneShell
  {
    object View { get; }
    UIElement CreateView();
  }
}
