/*
 * Code-behind for the advanced settings group box; it only loads its markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.Settings
{
    /// <summary>
    /// Interaction logic for AdvancedGroupBox.xaml
    /// </summary>
    public partial class AdvancedGroupBox : UserControl
    {
        public AdvancedGroupBox()
        {
            InitializeComponent();
        }
    }
}
