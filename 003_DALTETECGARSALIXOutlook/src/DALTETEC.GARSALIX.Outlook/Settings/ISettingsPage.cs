/*
 * Defines a settings page contract of three read-only strings: title, description, view contract.
 */
namespace DALTETEC.GARSALIX.Outlook.Settings
{
  public interface ISettingsPage
  {
    string Title { get; }
    string Description { get; }
    string ViewContract { get; }
  }
}
