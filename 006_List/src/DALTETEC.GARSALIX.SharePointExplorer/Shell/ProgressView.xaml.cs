/*
 * Code-behind for the progress view, a borderless user control that only loads its layout defined
 * in XAML.
 */
using DALTETEC.GARSALIX.Infrastructure.Controls;
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.Shell
{
    /// <summary>
    /// Interaction logic for ProgressView.xaml
    /// </summary>
    public partial class ProgressView : BorderlessUserControl
    {
        public ProgressView()
        {
            InitializeComponent();
        }
    }
}
