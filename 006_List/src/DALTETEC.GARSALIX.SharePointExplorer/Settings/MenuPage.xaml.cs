/*
 * Code-behind for a settings menu page: fixed page metadata, plus a button that opens the settings
 * window.
 */
using System.Windows;
using System.Windows.Controls;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Controls;
using DALTETEC.GARSALIX.Outlook.Settings;
using DALTETEC.GARSALIX.Outlook.Support;

namespace DALTETEC.GARSALIX.SharePointExplorer.Settings
{
  /// <summary>
  /// Interaction logic for MenuPage.xaml.
  /// </summary>
  public partial class MenuPage : UserControl, IModernPageView
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="MenuPage" /> class.
    /// </summary>
    public MenuPage()
    {
      this.InitializeComponent();
    }

    #region IModernPageView Members
    /// <summary>
    /// Index 0, KeepAlive true and a null Title are constants, not configurable values.
    /// </summary>
    public int Index
    {
      get { return 0; }
    }

    public bool KeepAlive
    {
      get { return true; }
    }

    public string Title
    {
      get { return null; }
    }
    #endregion

    /// <summary>
    /// The settings service is resolved at click time through the service locator.
    /// </summary>
    private void Button_Click(object sender, RoutedEventArgs e)
    {
      ServiceLocator.Current.GetInstance<ISettingsService>().ShowSettingsWindow();
    }
  }
}
