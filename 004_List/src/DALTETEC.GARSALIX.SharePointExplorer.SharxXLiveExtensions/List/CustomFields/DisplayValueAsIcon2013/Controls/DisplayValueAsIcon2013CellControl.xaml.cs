/*
 * Code-behind for an icon cell control that adds no logic beyond loading its XAML through
 * InitializeComponent.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.DisplayValueAsIcon2013.Controls
{
  public partial class DisplayValueAsIcon2013CellControl : UserControl
  {
    public DisplayValueAsIcon2013CellControl()
    {
      InitializeComponent();
    }
  }
}
