/*
 * String names for the item browser's states: initialized, navigating, navigated, redirecting and
 * suspended.
 */
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms.Controls
{
    public static class ItemBrowserState
    {
        public const string Initialized = "Initialized";
        public const string Navigating = "Navigating";
        public const string Navigated = "Navigated";
        public const string Redirecting = "Redirecting";
        public const string Suspended = "Suspended";
    }
}
