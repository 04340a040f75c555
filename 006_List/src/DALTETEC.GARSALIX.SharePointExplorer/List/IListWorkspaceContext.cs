/*
 * Gives a list workspace a command for navigating.
 */
using System.Windows;
using System.Windows.Input;

namespace DALTETEC.GARSALIX.SharePointExplorer.List
{
    public interface IListWorkspaceContext
    {
        ICommand NavigateCommand { get; }
    }
}
