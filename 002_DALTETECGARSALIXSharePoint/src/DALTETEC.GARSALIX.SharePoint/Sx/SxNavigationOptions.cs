using System;

namespace DALTETEC.GARSALIX.SharePoint.Sx
{
    using DALTETEC.GARSALIX.Infrastructure.Logging;
    using DALTETEC.GARSALIX.SharePoint.Client.Models;
    using DALTETEC.GARSALIX.SharePoint.WebServices;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents argument that will be used dureing parsing the entire web SxWeb.Ensure{VariableName} methods.
    /// </summary>
    public class SxNavigationOptions
    {
        /// <summary>
        /// Initializes a default SxNavigationOptions instance.
        /// </summary>
        public SxNavigationOptions()
        {
            // By default every loading and grouping option is on. The one exception is adding Site
            // Contents to the SharxX navigation.
            this.LoadListsAndLibraries = true;
            this.LoadSubwebs = true;
            this.LoadFollowingGroups = true;
            this.LoadFollowingSites = true;
            this.GroupNavigationElements = true;

            this.LoadSharxXNavigation = true;
            // Site Contents items are added to the Quick Launch navigation by default, but not to
            // the SharxX navigation. Callers that want them there must set this flag themselves.
            this.IncludeSiteContentsToSharxXNavigation = false; //No need
            this.LoadQuickLaunchNavigation = true;
            this.IncludeSiteContentsToQuickLaunchNavigation = true;
        }

        /// <summary>
        /// Gets or sets a value indicating whether all lists and libraries will be populate to SxWebParsingResult object at parsing SxWeb.
        /// </summary>
        public bool LoadListsAndLibraries { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether all subwebs will be populate to SxWebParsingResult object at parsing SxWeb.
        /// </summary>
        public bool LoadSubwebs { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether all groups that current user is unique or non-unique member will be populate to SxWebParsingResult at parsing SxWeb.
        /// </summary>
        public bool LoadFollowingGroups { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether all sites that current user following will be populate to SxWebParsingResult object at parsing SxWeb.
        /// </summary>
        public bool LoadFollowingSites { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether all navigation elements saved as Global/Current navigation will be sorted by Created time in ascending order at parsing SxWeb.
        /// </summary>
        public bool GroupNavigationElements { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if all navigation items in Global(Top) and Current(Quick Launch) Navigation will be populated to SxWebSiteNavigationCollection object at parsing SxWeb.
        /// </summary>
        public bool LoadSharxXNavigation { get; set; }

        /// <summary>
        /// Gets or sets a value that indicating if navigation items in Site Contents will be also need to populated to SxWebSiteNavigationCollection object at parsing SxWeb.
        /// </summary>
        public bool IncludeSiteContentsToSharxXNavigation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if all navigation items saved in Current(Quick Launch) Navigation will be populated to SxNavigationCollection at parsing SxWeb.
        /// </summary>
        public bool LoadQuickLaunchNavigation { get; set; }

        /// <summary>
        /// Gets or sets a value that indicating if navigation items in Site Contents will be also need to populated to SxWebSiteNavigationCollection object at parsing SxWeb.
        /// </summary>
        public bool IncludeSiteContentsToQuickLaunchNavigation { get; set; }
    }

    /// <summary>
    /// Represents the language information of target SharePoint Site where the given instance of SxWeb is located.
    /// </summary>
    [Serializable()]
    public class SxLanguageInfo
    {
        /// <summary>
        /// Gets or sets the language code identifier in string format.
        /// </summary>
        [XmlAttribute()]
        public string LCID { get; set; }
    }
}
