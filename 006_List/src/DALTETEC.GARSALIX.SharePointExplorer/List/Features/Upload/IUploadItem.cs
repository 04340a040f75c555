/*
 * A file or folder to upload, arranged in a tree through Parent, Children and Level. Name and
 * Counter are read-only, while the parts around them (prefix, name body with a default, suffix,
 * counter format and value, extension) are settable; it also tracks the local path, any error and
 * SharePoint placement.
 */
using System;
using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload
{
    public interface IUploadItem
    {
        String Prefix { get; set; }
        String NameBody { get; set; }
        String DefaultNameBody { get; set; }
        String Suffix { get; set; }

        String CounterFormat { get; set; }
        int CounterValue { get; set; }
        String Counter { get; }

        String Extension { get; set; }
        string Name { get; }

        IUploadItemCollection Children { get; set; }
        IUploadItem Parent { get; set; }
        int Level { get; }

        String LocalPath { get; set; }

        bool IsFolder { get; set; }
        Exception Error { get; set; }

        Object ExtraData { get; set; }

        //Sharepoint specific
        string RootFolderUrl { get; set; }

        /// <summary>
        /// FileRef is read-only, unlike RootFolderUrl and ExistsOnSharePoint, which callers set.
        /// </summary>
        String FileRef { get; }
        bool ExistsOnSharePoint { get; set; }

        ISPItem ListItem { get; set; }
    }
}
