/*
 * A feature offered to the list UI: its id, title and command.
 */
using System.Windows.Input;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features
{
    public interface IListFeature
    {
        string Id { get; }
        string Title { get; }
        ICommand Command { get; }
    }
}
