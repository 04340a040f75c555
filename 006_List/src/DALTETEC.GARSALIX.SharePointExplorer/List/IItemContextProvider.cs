/*
 * Implemented by anything that can hand out an item context.
 */
namespace DALTETEC.GARSALIX.SharePointExplorer.List
{
    public interface IItemContextProvider
    {
        IItemContext ItemContext { get; }
    }
}
