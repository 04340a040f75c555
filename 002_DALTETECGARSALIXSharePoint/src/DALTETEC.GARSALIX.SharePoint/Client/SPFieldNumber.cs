/*
 * Adds the number of decimal places and a percentage flag for numeric fields to the base field
 * contract.
 */
using DALTETEC.GARSALIX.SharePoint.Client.Models;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    public interface ISPFieldNumber : ISPField
    {
        int Decimals { get; set; }
        bool Percentage { get; set; }
    }
}
