/*
 * Pairs a file name with a pending client-object-model result for its icon; ImageName returns that
 * result's Value, or null while no result has been assigned.
 */
using Microsoft.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePoint.Sx
{
    public class SxDocIconInfo
    {
        public string FileName { get; set; }
        public string ImageName
        {
            get
            {
                if (MapToIconResult != null)
                {
                    return MapToIconResult.Value;
                }
                else
                {
                    return null;
                }
            }
        }
        internal ClientResult<string> MapToIconResult { get; set; }
    }
}
