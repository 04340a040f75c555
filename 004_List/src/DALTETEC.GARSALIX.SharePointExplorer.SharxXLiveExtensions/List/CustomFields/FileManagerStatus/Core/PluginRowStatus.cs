using System;
using System.Collections.Generic;


namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.FileManagerStatus.Core
{
    /// <summary>
    /// Represents an internal object for the current plugin status
    /// The ids of the plugins and their status will be stored as a list (PluginRowStatus per plugin) in a xml-format within a column
    /// </summary>
    [Serializable]
    public  class PluginRowStatus
    {
        /// <summary>
        /// Gets or sets the id plugin.
        /// </summary>
        /// <value>The id plugin.</value>
        public Guid IdPlugin { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public PluginRowExecutionStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the short status message.
        /// </summary>
        /// <value>The short status message.</value>
        public string ShortStatusMessage { get; set; }

        /// <summary>
        /// Gets or sets the detailed status message.
        /// </summary>
        /// <value>The detailed status message.</value>
        public string DetailedStatusMessage { get; set; }

        /// <summary>
        /// Starts as an empty list from the constructor, so callers can add sessions without a null
        /// check.
        /// </summary>
        public List<ChangeSession> ChangeSessions {get;set;}

        /// <summary>
        /// Gets or sets the last changed time of the whole plugin
        /// </summary>
        /// <value>The last changed.</value>
        public DateTime LastChanged { get; set; }

        /// <summary>
        /// Gets or sets the action required.
        /// </summary>
        /// <value>The action required.</value>
        public ActionRequired ActionRequired { get; set; }

        /// <summary>
        /// Sets the execution step to the next, gets or sets the next step
        /// </summary>
        /// <value>The next step.</value>
        public PluginRowNextStep NextStep { get; set; }

        /// <summary>
        /// Defaults: not-executed status, LastChanged as local time (not UTC), and an empty session
        /// list. ActionRequired and NextStep are left unset.
        /// </summary>
        public PluginRowStatus()
        {
            Status = PluginRowExecutionStatus.NeutralNotExecuted;
            LastChanged = DateTime.Now;
            ChangeSessions = new List<ChangeSession>();
        }
    }
}
