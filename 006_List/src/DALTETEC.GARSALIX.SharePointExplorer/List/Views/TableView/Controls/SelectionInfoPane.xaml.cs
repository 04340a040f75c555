/*
 * Code-behind for the selection info pane. It only loads the XAML layout in its constructor and
 * has no logic of its own.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Infrastructure.Logging;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Controls
{
    /// <summary>
    /// Interaction logic for SelectionInfoPane.xaml
    /// </summary>
    public partial class SelectionInfoPane : UserControl
    {
        public SelectionInfoPane()
        {
            InitializeComponent();
        }
    }
}
