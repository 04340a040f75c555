/*
 * Adds a display format string for URL fields to the base field contract.
 */
using DALTETEC.GARSALIX.SharePoint.Client.Models;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    public interface ISPFieldUrl : ISPField
    {
        string Format { get; set; }
    }
}
