/*
 * Holds one constant region name, whose value matches its own identifier.
 */
namespace DALTETEC.GARSALIX.Outlook.Settings
{
  internal static class RegionNames
  {
    public const string SettingsPageRegion = "SettingsPageRegion";
  }
}
