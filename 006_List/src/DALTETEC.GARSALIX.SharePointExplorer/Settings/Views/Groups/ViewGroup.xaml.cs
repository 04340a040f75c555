/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.Settings.Views.Groups
{
    public partial class ViewGroup : UserControl
    {
        public ViewGroup()
        {
            InitializeComponent();
        }
    }
}
