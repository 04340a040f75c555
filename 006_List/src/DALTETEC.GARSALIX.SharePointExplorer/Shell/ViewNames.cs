/*
 * Gives the names of the shell's views as the full type names of their view classes. Because
 * typeof is used, each name is unique and stays in step with its class at compile time.
 */
using System;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation.Views;

namespace DALTETEC.GARSALIX.SharePointExplorer.Shell
{
    /// <summary>
    /// Provides the view names that are related to the Shell module.
    /// </summary>
    public static class ViewNames
    {
        /// <summary>
        /// Static readonly fields are set once, when the class is first used. The view types come
        /// from several namespaces.
        /// </summary>
        public static readonly String ActivationView = typeof(ActivationView).FullName;
        public static readonly String ProgressView = typeof(ProgressView).FullName;
        public static readonly String ShellView = typeof(ShellView).FullName;
        public static readonly String SitesView = typeof(DALTETEC.GARSALIX.SharePointExplorer.Navigation.Views.SitesView).FullName;
        public static readonly String FavoritesView = typeof(DALTETEC.GARSALIX.SharePointExplorer.Navigation.Views.FavoritesView).FullName;
        public static readonly String SettingsView = typeof(DALTETEC.GARSALIX.SharePointExplorer.Settings.SettingsView).FullName;
        public static readonly String HelpView = typeof(DALTETEC.GARSALIX.SharePointExplorer.Help.HelpView).FullName;
    }
}
