/*
 * Indexed collection of delete items; GetNext returns the item after a given one, so a caller can
 * walk them in order.
 */
using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Delete
{
    public interface IDeleteItemCollection : ICollection<IDeleteItem>
    {
        IDeleteItem this[int index] { get; set; }
        int IndexOf(IDeleteItem item);
        IDeleteItem GetNext(IDeleteItem item);
    }
}
