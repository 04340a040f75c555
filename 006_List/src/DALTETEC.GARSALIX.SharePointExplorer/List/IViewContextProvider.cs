/*
 * Exposes a view context to consumers.
 */
using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePointExplorer.List
{
    public interface IViewContextProvider
    {
        IViewContext ViewContext { get; }
    }
}
