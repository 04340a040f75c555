/*
 * Code-behind for a borderless user control. Its constructor only loads the XAML-defined content
 * through InitializeComponent, and it has no other logic.
 */
using DALTETEC.GARSALIX.Infrastructure.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Controls
{
  /// <summary>
  /// Interaction logic for LookupFieldSingleLineCellControl.xaml
  /// </summary>
  public partial class LookupFieldSingleLineCellControl : BorderlessUserControl
  {
    public LookupFieldSingleLineCellControl()
    {
      this.InitializeComponent();
    }
  }
}
