using System;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents the server settings of a web.
    /// </summary>
    public interface ISPServerSettings
    {
        /// <summary>
        /// This is a System.Version, so server versions compare by component, not as text.
        /// </summary>
        Version ServerVersion { get; set; }

        bool RecycleBinEnabled { get; set; }

        string ServerRelativeUrl { get; set; }
    }
}
