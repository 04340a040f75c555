/*
 * Exposes view identifiers as full type names.
 */
using System.Diagnostics.CodeAnalysis;
using DALTETEC.GARSALIX.Outlook.Settings.Views;

namespace DALTETEC.GARSALIX.Outlook
{
	/// <summary>
	/// Defines a view type name.
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Needed for this purpose.")]
	internal static class ViewNames
	{
		/// <summary>
		/// Derived from the type, so renaming or moving SettingsWorkspace changes this value.
		/// </summary>
		public static readonly string SettingWorkspace = typeof(SettingsWorkspace).FullName;
	}
}
