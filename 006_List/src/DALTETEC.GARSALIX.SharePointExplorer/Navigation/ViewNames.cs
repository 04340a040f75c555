using System;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation
{
    /// <summary>
    /// Provides the view names of the navigation (task pane tree) dialogs: the full names of the views, built with nameof so
    /// that naming a dialog does not load its WPF type.
    /// </summary>
    public static class ViewNames
    {
        /// <summary>
        /// The trailing dot joins namespace and type name. Each result must equal the key the view
        /// is registered under, since NavigationView resolves dialogs by this string.
        /// </summary>
        private const String ViewsNamespace = "DALTETEC.GARSALIX.SharePointExplorer.Navigation.Views.";

        public static readonly String NewLinkView = ViewsNamespace + nameof(Views.NewLinkView);
        public static readonly String NewGroupView = ViewsNamespace + nameof(Views.NewGroupView);
        public static readonly String PropertiesView = ViewsNamespace + nameof(Views.PropertiesView);
        public static readonly String ExtendToMailLibraryView = ViewsNamespace + nameof(Views.ExtendToMailLibraryView);
        public static readonly String SaveToView = ViewsNamespace + nameof(Views.SaveToView);
        public static readonly String MoveToView = ViewsNamespace + nameof(Views.MoveToView);
        public static readonly String ErrorView = ViewsNamespace + nameof(Views.ErrorView);
        /// <summary>
        /// Renaming reuses the new-link flyout, which lives one namespace deeper.
        /// </summary>
        public static readonly String RenameLinkView = ViewsNamespace + "Flyouts." + nameof(Views.Flyouts.NewLinkFlyout);
    }
}
