/*
 * Describes the privacy settings page: its title comes from an application resource, and its view
 * contract is the full type name of PrivacyPageView.
 */
using DALTETEC.GARSALIX.Outlook.Settings.Pages.Privacy.Views;
using System.Windows;

namespace DALTETEC.GARSALIX.Outlook.Settings.Pages.Privacy
{
    public class PrivacySettingsPage : ISettingsPage
    {
        public PrivacySettingsPage()
        {
            ViewContract = typeof(PrivacyPageView).FullName;
        }

        public string Title
        {
            get
            {
                try
                {
                    // FindResource throws when the key is missing, so the catch turns any lookup
                    // failure into an empty title.
                    return Application.Current.FindResource("daltetec_garsalix_outlook_settings_privacy") as string;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        public string Description { get; private set; }

        public string ViewContract { get; private set; }
    }
}
