using Microsoft.Office.Core;

namespace DALTETEC.GARSALIX.Infrastructure.Office
{
    /// <summary>
    /// Creates Office custom task panes through the host's task-pane factory.
    /// </summary>
    /// <remarks>
    /// Declared in the Outlook assembly: its members are typed with the Office interop types that assembly embeds.
    /// </remarks>
    public interface ITaskPaneService
    {
        /// <summary>
        /// Gets the Office custom task-pane factory.
        /// </summary>
        ICTPFactory OfficeCustomTaskPaneFactory { get; }

        /// <summary>
        /// Creates the add-in's task pane in an explorer window.
        /// </summary>
        CustomTaskPane CreateTaskPane(object outlookExplorer);

        /// <summary>
        /// Creates a task pane showing an ActiveX control.
        /// </summary>
        CustomTaskPane CreateTaskPane(string axControlId, string title, object parentWindow);

        /// <summary>
        /// Creates a task pane showing an ActiveX control, docked as given.
        /// </summary>
        CustomTaskPane CreateTaskPane(string axControlId, string title, MsoCTPDockPosition dockPosition, MsoCTPDockPositionRestrict dockPositionRestrict, object parentWindow);
    }
}
