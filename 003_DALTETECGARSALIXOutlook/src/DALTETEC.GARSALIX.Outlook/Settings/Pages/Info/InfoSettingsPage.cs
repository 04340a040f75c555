/*
 * Describes the info settings page. Its title is looked up in application resources on each read,
 * falling back to an empty string when the lookup throws, and its view contract is the full type
 * name of InfoPageView.
 */
using DALTETEC.GARSALIX.Outlook.Settings.Pages.Info.Views;
using System;
using Application = System.Windows.Application;

namespace DALTETEC.GARSALIX.Outlook.Settings.Pages.Info
{
    public sealed class InfoSettingsPage : ISettingsPage
    {
        public InfoSettingsPage()
        {
            this.ViewContract = typeof(InfoPageView).FullName;
        }

        public string Title
        {
            get
            {
                try
                {
                    return Application.Current.FindResource("daltetec_garsalix_outlook_settings_info") as string;
                }
                catch
                {
                    return String.Empty;
                }
            }
        }

        /// <summary>
        /// Never assigned in this class, so it stays null.
        /// </summary>
        public string Description
        {
            get;
            private set;
        }

        public string ViewContract
        {
            get;
            private set;
        }
    }
}
