using System;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation.Views;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation
{
    /// <summary>
    /// Provides the view names of the navigation (task pane tree) dialogs.
    /// </summary>
    public static class ViewNames
    {
        public static readonly String NewLinkView = typeof(NewLinkView).FullName;
        public static readonly String NewGroupView = typeof(NewGroupView).FullName;
        public static readonly String PropertiesView = typeof(PropertiesView).FullName;
        public static readonly String ExtendToMailLibraryView = typeof(ExtendToMailLibraryView).FullName;
        public static readonly String SaveToView = typeof(SaveToView).FullName;
        public static readonly String MoveToView = typeof(MoveToView).FullName;
        public static readonly String ErrorView = typeof(ErrorView).FullName;
        public static readonly String RenameLinkView = typeof(Views.Flyouts.NewLinkFlyout).FullName;
    }
}
