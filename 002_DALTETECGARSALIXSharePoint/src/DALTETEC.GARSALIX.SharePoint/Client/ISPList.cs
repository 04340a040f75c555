/*
 * Describes a SharePoint list or document library as a set of properties that ISPListService
 * passes around: LoadList builds one from a navigation element, and the loading of views, items,
 * attachments and content types takes the list as an argument.
 */
using System;
using DALTETEC.GARSALIX.SharePoint.Client.Models;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a list or a document library.
    /// </summary>
    public interface ISPList
    {
        Guid Id { get; set; }

        ISPNavigationElement NavigationModel { get; set; }

        /// <summary>
        /// BaseType is an int here, while ISPNavigationElement.BaseType is a string.
        /// </summary>
        int BaseType { get; set; }

        ISPView DefaultView { get; set; }

        string DefaultViewUrl { get; set; }

        string Description { get; set; }

        string DisplayName { get; set; }

        string DocTemplateUrl { get; set; }

        /// <summary>
        /// Get-only, as are IsDocumentLibrary and AbsoluteUrl, so callers read these but cannot
        /// assign them.
        /// </summary>
        string DisplayFormUrl { get; }

        SPListType Type { get; set; }

        bool EnableAttachments { get; set; }

        bool EnableFolderCreation { get; set; }

        bool EnableMinorVersion { get; set; }

        ISPFieldCollection Fields { get; set; }

        string FormsUrl { get; set; }

        bool IsDocumentLibrary { get; }

        string InternalName { get; set; }

        /// <summary>
        /// A string, not a number.
        /// </summary>
        string ItemCount { get; set; }

        string AbsoluteUrl { get; }

        string ParentWebUrl { get; set; }

        string ImageUrl { get; set; }

        string LayoutsFolderUrl { get; set; }

        bool RequireCheckOut { get; set; }

        string RootFolder { get; set; }

        ISPViewCollection Views { get; set; }

        ISPRegionalSettings RegionalSettings { get; set; }

        ISPServerSettings ServerSettings { get; set; }
    }
}
