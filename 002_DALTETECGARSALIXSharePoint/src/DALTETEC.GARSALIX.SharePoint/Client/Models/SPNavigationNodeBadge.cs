/*
 * Plain data holder pairing a string Id with an untyped Value.
 */
namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    public class SPNavigationNodeBadge : ISPNavigationNodeBadge
    {
        public SPNavigationNodeBadge()
        {
        }

        public string Id { get; set; }

        public object Value { get; set; }
    }
}
