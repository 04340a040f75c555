using DALTETEC.GARSALIX.Infrastructure.Caching;
using DALTETEC.GARSALIX.SharePoint.Client.Caching;

namespace DALTETEC.GARSALIX.SharePoint.Sx.Caching
{
	internal class SxResourceCacheId
	{
		public SxResourceCacheId()
		{
		}
	}
}
