/*
 * A field provider for lists that also carries a string id.
 */
using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePoint.Client;
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.List
{
    internal interface IListFieldProviderService : ISPFieldProvider
    {
        string Id { get; }
    }
}
