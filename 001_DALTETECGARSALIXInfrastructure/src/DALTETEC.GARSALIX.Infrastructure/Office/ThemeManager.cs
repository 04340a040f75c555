using System;
using Microsoft.Win32;

namespace DALTETEC.GARSALIX.Infrastructure.Office
{
    /// <summary>
    /// Follows the Office UI theme of the hosting Office version for the task pane; it can be suspended
    /// while the user chooses not to use the Office theme.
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
        /// Stops following the Office theme.
        /// </summary>
        public void Suspend()
        {
            this.IsSuspended = true;
        }

        /// <summary>
        /// Follows the Office theme again, reading its current value.
        /// </summary>
        public void Resume()
        {
            if (!this.IsDisposed)
            {
                this.OfficeTheme = ReadOfficeTheme(this.OfficeVersion);
                this.IsSuspended = false;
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
