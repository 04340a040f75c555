/*
 * Serializable message, detail text and icon URL for a plugin row's next step; the constructor
 * starts all three strings empty rather than null, and OverrideErrorMessage defaults to false.
 */
using System;
using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.FileManagerStatus.Core {
   [Serializable]
    public class PluginRowNextStep {

        public PluginRowNextStep() {
            this.ShortMessage = string.Empty;
            this.StatusIconUrl = String.Empty;
            this.DetailMessage = string.Empty;

        }

        public string ShortMessage { get; set; }

        public string DetailMessage { get; set; }


        public string StatusIconUrl { get; set; }

        public bool OverrideErrorMessage { get; set; }
    }
}
