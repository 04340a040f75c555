/*
 * Loads versioning items for the list and items named in a context, all at once or one SharePoint
 * item at a time, then checks items in or out or discards a checkout. Each action returns a
 * Boolean, and CheckIn also takes a source item beside the target.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning
{
    public interface IVersioningService
    {
        IVersioningItemCollection LoadItems(IVersioningContext versioningContext, CancellationToken cancellationToken);
        IVersioningItem LoadItem(IVersioningContext versioningContext, ISPItem spItem, CancellationToken cancellationToken);

        Boolean CheckIn(IVersioningContext versioningContext, IVersioningItem versioningItem, IVersioningItem sourceItem, CancellationToken cancellationToken);
        Boolean CheckOut(IVersioningContext versioningContext, IVersioningItem versioningItem, CancellationToken cancellationToken);
        Boolean DiscardCheckOut(IVersioningContext versioningContext, IVersioningItem versioningItem, CancellationToken cancellationToken);
    }
}
