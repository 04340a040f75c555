/*
 * Declares two empty internal classes, each with only a parameterless constructor.
 */
namespace DALTETEC.GARSALIX.SharePoint.Sx.Caching
{
    class SxDataCacheType 
    {
        public SxDataCacheType()
        { }
    }

    class SxDataCacheInfo
    {
        public SxDataCacheInfo() { }
    }
}
