/*
 * Adds a date-time display format setting to the base field contract.
 */
using DALTETEC.GARSALIX.SharePoint.Client.Models;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    public interface ISPFieldDateTime : ISPField
    {
        SPFieldDateTimeFormatType DisplayFormat { get; set; }
    }
}
