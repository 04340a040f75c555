/*
 * Gives each upload view a string name equal to its namespace-qualified type name, so the name
 * follows the class if it is renamed or moved and no two views share one. The fields are static
 * and read-only, computed once when the class is first used.
 */
using System;
using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Views;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Views.Loader;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Views.IssueResolver;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Views.Uploader;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Views.Reporter;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Views.PropertiesEditor;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload
{
    public static class ViewNames
    {
        /// <summary>
        /// FullName includes the namespace, so the value is the namespace, a dot, then
        /// UploadDialog.
        /// </summary>
        public static readonly String UploadDialog = typeof(UploadDialog).FullName;
        public static readonly String LoaderView = typeof(LoaderView).FullName;
        public static readonly String IssueResolverView = typeof(IssueResolverView).FullName;
        public static readonly String UploaderView = typeof(UploaderView).FullName;
        public static readonly String ReporterView = typeof(ReporterView).FullName;
        public static readonly String PropertiesEditorView = typeof(PropertiesEditorView).FullName;
        public static readonly String EditPropertiesItemView = typeof(EditPropertiesItemView).FullName;
    }
}
