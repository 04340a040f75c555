/*
 * Form pane control whose logic is its ICompositeContentLifetime member. KeepAlive returns true on
 * every call, and the rest of the pane comes from its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.EmailPreview.ViewModels;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using System.Windows.Interop;
using DALTETEC.GARSALIX.Infrastructure.Controls;
using DALTETEC.GARSALIX.Infrastructure;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.Workspace.Controls
{
    /// <summary>
    /// Interaction logic for FormPane.xaml
    /// </summary>
    public partial class FormPane : UserControl, ICompositeContentLifetime
    {
        public FormPane()
        {
            this.InitializeComponent();
        }

        #region ICompositeContentLifetime Members

        public bool KeepAlive
        {
            // A fixed value with no setter, so no instance can answer false.
            get { return true; }
        }

        #endregion
    }
}
