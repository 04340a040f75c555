/*
 * Serializable record of an action asked of a user: the action type, when it was requested, and
 * the Guid of the referenced object.
 */
using System;
using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.FileManagerStatus.Core
{
    [System.Serializable]
    public class ActionRequired
    {
        public string User { get; set; }

        
        public ActionType Type { get; set; }

        public DateTime RequestTime { get; set; }

        public Guid IdReferenceObject { get; set; }
    }
}
