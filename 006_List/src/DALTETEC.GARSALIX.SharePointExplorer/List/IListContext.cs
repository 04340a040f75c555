/*
 * State of a list: the SharePoint list, selected view, workspace, commands to show and close a
 * dialog, and a settable DialogData value.
 */
using System.Windows.Input;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List
{
    public interface IListContext
    {
        ISPList SPList { get; }

        IViewContext SelectedViewContext { get; }

        IListWorkspaceContext WorkspaceContext { get; }

        ICommand ShowDialogCommand { get; }

        ICommand CloseDialogCommand { get; }

        object DialogData { get; set; }
    }
}
