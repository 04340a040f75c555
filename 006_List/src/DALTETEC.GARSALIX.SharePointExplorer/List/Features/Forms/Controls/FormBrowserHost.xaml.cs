/*
 * Code-behind for a WPF user control: the constructor loads the XAML layout, and FormBrowser is a
 * plain settable reference. The two private setup and release methods have empty bodies, so this
 * class never creates, attaches or frees a browser itself.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms.Integration;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Infrastructure.Logging;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms.Controls
{
    /// <summary>
    /// Interaction logic for FormBrowserHost.xaml
    /// </summary>
    public partial class FormBrowserHost : UserControl
    {
        public FormBrowserHost()
        {
            InitializeComponent();
        }

        public FormBrowserControl FormBrowser { get; set; }

        #region private methods
        private void InitializeFormBrowser()
        {
        }

        private void ReleaseFormBrowser()
        {
        }
        #endregion
    }
}
