using System;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Views;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Views.CommentsEditor;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Views.Confirmation;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Views.IssueResolver;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Views.Progress;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning
{
    /// <summary>
    /// Provides the view names of the versioning (check in, check out, discard check out) feature.
    /// </summary>
    public static class ViewNames
    {
        public static readonly String VersioningDialog = typeof(VersioningDialog).FullName;
        public static readonly String ConfirmationView = typeof(ConfirmationView).FullName;
        public static readonly String CommentsEditorView = typeof(CommentsEditorView).FullName;
        public static readonly String IssueResolverView = typeof(IssueResolverView).FullName;
        public static readonly String ProgressView = typeof(ProgressView).FullName;
    }
}
