/*
 * Pairs a delete item with the exception raised for it and a title.
 */
using System;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Delete
{
    public interface IDeleteItemIssue
    {
        IDeleteItem Item { get; set; }
        Exception Error { get; set; }
        string Title { get;  }
    }
}
