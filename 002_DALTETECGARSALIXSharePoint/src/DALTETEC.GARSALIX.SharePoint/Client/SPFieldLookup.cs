/*
 * Adds the reference to the target list of a lookup field to the base field contract.
 */
using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePoint.Client.Models;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    public interface ISPFieldLookup : ISPField
    {
        string List { get; set; }
    }
}
