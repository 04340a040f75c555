/*
 * Plain data about a plugin: the id of its SharePoint feature, its name, and a flag about hiding
 * earlier errors.
 */
using System;
using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.FileManagerStatus.Core
{
    public class SimplePluginInfo
    {
        public Guid IdSpFeature { get; set; }

        public string Name { get; set; }

        public bool SuccessExecHidesPrevErrors { get; set; }
    }
}
