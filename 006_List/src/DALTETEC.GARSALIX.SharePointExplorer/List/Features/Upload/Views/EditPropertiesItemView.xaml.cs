/*
 * Code-behind for a WPF user control whose content and bindings come from its XAML; the class adds
 * no logic of its own.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Interop;
using Microsoft.Win32;
using System.Windows.Resources;
using DALTETEC.GARSALIX.Infrastructure;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.ViewModels;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Views
{
    public partial class EditPropertiesItemView : UserControl
    {
        public EditPropertiesItemView()
        {
            // Loads the control's XAML-defined content; without this call the control stays empty.
            this.InitializeComponent();
        }
    }
}
