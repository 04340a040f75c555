using System;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning
{
    /// <summary>
    /// Provides the view names of the versioning (check in, check out, discard check out) feature: the full names of the
    /// views, built with nameof so that naming a view does not load its WPF type.
    /// </summary>
    public static class ViewNames
    {
        /// <summary>
        /// The trailing dot is needed because each name below is this prefix plus a sub-namespace
        /// and a type name, such as "…Views.Progress.ProgressView". nameof checks only the type
        /// name, so the namespace text must be kept in step with the views by hand.
        /// </summary>
        private const String ViewsNamespace = "DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Views.";

        public static readonly String VersioningDialog = ViewsNamespace + nameof(Views.VersioningDialog);
        public static readonly String ConfirmationView = ViewsNamespace + "Confirmation." + nameof(Views.Confirmation.ConfirmationView);
        public static readonly String CommentsEditorView = ViewsNamespace + "CommentsEditor." + nameof(Views.CommentsEditor.CommentsEditorView);
        public static readonly String IssueResolverView = ViewsNamespace + "IssueResolver." + nameof(Views.IssueResolver.IssueResolverView);
        public static readonly String ProgressView = ViewsNamespace + "Progress." + nameof(Views.Progress.ProgressView);
    }
}
