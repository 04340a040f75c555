
/*
 * Empty internal class with only a parameterless constructor and no state.
 */
namespace DALTETEC.GARSALIX.SharePoint.Sx.Caching
{
	internal class SxResourceCacheId
	{
		public SxResourceCacheId()
		{
		}
	}
}
