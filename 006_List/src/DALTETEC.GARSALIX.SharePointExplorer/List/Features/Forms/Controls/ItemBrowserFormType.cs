/*
 * String names for the kinds of item form the item browser can show: new item, new folder,
 * display, edit and check-in.
 */
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms.Controls
{
    public static class ItemBrowserFormType
    {
        public const string NewFolder = "NewFolder";
        public const string New = "New";
        public const string Display = "Display";
        public const string Edit = "Edit";
        public const string Checkin = "Checkin";
    }
}
