/*
 * Declares an internal class whose only member is an empty constructor.
 */
namespace DALTETEC.GARSALIX.SharePoint.Sx
{
    using Microsoft.SharePoint.Client;
    
    internal class SxCacheManager
    {
        public SxCacheManager()
        {
        }
    }
}
