/*
 * Settings page for the modern page host. It only loads its XAML and answers IModernPageView with
 * fixed values: index 2, kept alive between visits, titled "Settings".
 */
using System.Windows.Controls;
using DALTETEC.GARSALIX.Infrastructure.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.Settings
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl, IModernPageView
    {
        public SettingsView()
        {
            this.InitializeComponent();
        }

        #region IModernPageView Members

        public int Index
        {
            get { return 2; }
        }

        /// <summary>
        /// True on every call, so the host may keep this page after navigating away.
        /// </summary>
        public bool KeepAlive
        {
            get { return true; }
        }

        public string Title
        {
            get { return "Settings"; }
        }

        #endregion
    }
}
