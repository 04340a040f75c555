/*
 * Declares one operation that shows the settings window and returns nothing.
 */
namespace DALTETEC.GARSALIX.Outlook.Settings
{
  public interface ISettingsService
  {
    void ShowSettingsWindow();
  }
}
