using DALTETEC.GARSALIX.Infrastructure.Controls;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Interop;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Controls
{
    /// <summary>
    /// Interaction logic for UrlFieldImageCellControl.xaml
    /// </summary>
    public partial class UrlFieldImageCellControl : BorderlessUserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UrlFieldImageCellControl"/> class.
        /// </summary>
        public UrlFieldImageCellControl()
        {
            // All of this cell's content comes from the XAML loaded here. The class adds no logic
            // of its own.
            InitializeComponent();
        }
    }
}
