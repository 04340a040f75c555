/*
 * Adds currency formatting settings, the number of decimal places and a locale id, to the base
 * field contract.
 */
using DALTETEC.GARSALIX.SharePoint.Client.Models;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    public interface ISPFieldCurrency : ISPField
    {
        int Decimals { get; set; }
        string LCID { get; set; }
    }
}
