using System;
using System.Linq;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.Themes;
using Microsoft.Win32;

namespace DALTETEC.GARSALIX.Infrastructure.Office
{
    /// <summary>
    /// Follows the Office UI theme of the hosting Office version for the task pane (through the theme service); it can be
    /// suspended while the user chooses not to use the Office theme.
    /// </summary>
    public sealed class ThemeManager : IDisposable
    {
        #region Fields

        private const string ThemeValueName = "UI Theme";

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ThemeManager" /> class for an Office version.
        /// </summary>
        /// <param name="officeVersion">The version of the hosting Office application.</param>
        public ThemeManager(Version officeVersion)
        {
            if (officeVersion == null)
            {
                throw new ArgumentNullException("officeVersion");
            }

            this.OfficeVersion = officeVersion;
            this.OfficeTheme = ReadOfficeTheme(officeVersion);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the version of the hosting Office application.
        /// </summary>
        public Version OfficeVersion { get; private set; }

        /// <summary>
        /// Gets the Office UI theme number (the "UI Theme" value of the Office common settings), or null when unset.
        /// </summary>
        public int? OfficeTheme { get; private set; }

        /// <summary>
        /// Gets whether the manager stopped following the Office theme.
        /// </summary>
        public bool IsSuspended { get; private set; }

        /// <summary>
        /// Gets whether the manager was disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Stops following the Office theme: the task pane shows the user's theme again.
        /// </summary>
        public void Suspend()
        {
            this.IsSuspended = true;
            this.ApplyTheme();
        }

        /// <summary>
        /// Follows the Office theme again, reading its current value, and shows it in the task pane.
        /// </summary>
        public void Resume()
        {
            if (!this.IsDisposed)
            {
                this.OfficeTheme = ReadOfficeTheme(this.OfficeVersion);
                this.IsSuspended = false;
                this.ApplyTheme();
            }
        }

        /// <summary>
        /// Stops following the Office theme for good.
        /// </summary>
        public void Dispose()
        {
            this.IsSuspended = true;
            this.IsDisposed = true;
        }

        /// <summary>
        /// Loads the theme of the task pane: the one matching the Office theme while following it, else the user's theme.
        /// </summary>
        private void ApplyTheme()
        {
            var themeService = ServiceLocator.Current.GetInstance<IThemeService>();
            string themeName = this.IsSuspended
                ? ServiceLocator.Current.GetInstance<IConfigurationService>().GetConfigurationProvider<ConfigurationProvider>().Theme
                : GetOfficeThemeName(this.OfficeVersion, this.OfficeTheme);

            Theme theme = themeService.Themes.FirstOrDefault(t => string.Equals(t.Name, themeName, StringComparison.OrdinalIgnoreCase));
            if (theme != null)
            {
                themeService.LoadTheme(theme);
            }
        }

        /// <summary>
        /// Gets the theme closest to an Office theme: Office 2013 has White (0), Light Gray (1) and Dark Gray (2);
        /// Office 2016 and later have Colorful (0, Outlook's blue), Dark Gray (3), Black (4) and White (5).
        /// </summary>
        private static string GetOfficeThemeName(Version officeVersion, int? officeTheme)
        {
            if (officeVersion.Major == 15)
            {
                return officeTheme == 2 ? "Minimal" : "Lite";
            }

            switch (officeTheme)
            {
                case 3:
                    return "Minimal";
                case 4:
                    return "Black";
                case 5:
                    return "Lite";
                default:
                    return "Fabric";
            }
        }

        private static int? ReadOfficeTheme(Version officeVersion)
        {
            try
            {
                string keyName = string.Format(@"Software\Microsoft\Office\{0}.0\Common", officeVersion.Major);
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName))
                {
                    object value = key != null ? key.GetValue(ThemeValueName) : null;
                    if (value is int)
                    {
                        return (int)value;
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        #endregion
    }
}
