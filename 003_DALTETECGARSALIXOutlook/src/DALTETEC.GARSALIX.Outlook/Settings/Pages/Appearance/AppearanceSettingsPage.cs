using System.Windows;
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.Outlook.Settings.Pages.Appearance
{
    /// <summary>
    /// Model for appearance settings page.
    /// </summary>
    public sealed class AppearanceSettingsPage : ISettingsPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AppearanceSettingsPage"/> class
        /// </summary>
        public AppearanceSettingsPage()
        {
            // The contract is the view's full type name, so renaming or moving AppearancePageView
            // changes this string.
            this.ViewContract = typeof(Views.AppearancePageView).FullName;
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        public string Title
        {
            get
            {
                // FindResource throws when the key is missing, and a missing Application.Current
                // also throws. Both cases produce an empty title. A non-string resource yields
                // null through "as".
                try
                {
                    return Application.Current.FindResource("daltetec_garsalix_outlook_settings_personalization") as string;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Gets the view contract.
        /// </summary>
        public string ViewContract { get; private set; }
    }
}
