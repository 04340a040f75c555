/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.Settings
{
    public partial class ResetGroupBox : UserControl
    {
        public ResetGroupBox()
        {
            InitializeComponent();
        }
    }
}
