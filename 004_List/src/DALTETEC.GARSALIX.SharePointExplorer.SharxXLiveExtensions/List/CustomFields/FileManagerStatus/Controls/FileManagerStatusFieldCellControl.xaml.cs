/*
 * Code-behind for a WPF user control that draws a file manager status cell; its only logic is
 * loading the XAML-defined content.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.Vizit;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using Microsoft.Win32;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.FileManagerStatus.Controls
{
    /// <summary>
    /// Interaction logic for FileManagerStatusFieldCellControl.xaml
    /// </summary>
    public partial class FileManagerStatusFieldCellControl : UserControl
    {
               
        public FileManagerStatusFieldCellControl()
        {
            // Builds the visual tree declared in the matching XAML; named elements from that
            // markup are not available before this call.
            InitializeComponent();
        }
    }
}
