using System.Windows.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.Settings
{
  /// <summary>
  /// Interaction logic for NavigationGroupBox.xaml.
  /// </summary>
  public partial class NavigationGroupBox : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="NavigationGroupBox" /> class.
    /// </summary>
    public NavigationGroupBox()
    {
      // Loads the markup; this class adds no behavior of its own.
      this.InitializeComponent();
    }
  }
}
