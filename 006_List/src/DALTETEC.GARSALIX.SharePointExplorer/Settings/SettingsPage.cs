using DALTETEC.GARSALIX.Outlook.Settings;
using DALTETEC.GARSALIX.SharePointExplorer.Settings.Views;

namespace DALTETEC.GARSALIX.SharePointExplorer.Settings
{
    /*
    * Needed to implement the ISettingsPage interface 
    * for the SettingsPage to be discovered and loaded into Settings for Outlook BizHub
    */
    public class SettingsPage : ISettingsPage
    {
        public SettingsPage()
        {
            Title = "SharePoint Explorer";

            // The view is identified by the full type name of SettingsPageView. Description is
            // never assigned and stays null.
            ViewContract = typeof(SettingsPageView).FullName;
        }

        public string Title { get; private set; }

        public string Description { get; private set; }

        public string ViewContract { get; private set; }
    }
}
