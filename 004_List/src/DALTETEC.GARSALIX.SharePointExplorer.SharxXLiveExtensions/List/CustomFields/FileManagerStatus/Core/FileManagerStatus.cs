/*
 * Enumerations for plugin execution results, change history entry kinds and client page reload
 * actions. The explicit numeric values are what gets stored and compared, so existing numbers must
 * stay fixed when members are added.
 */
using System;
using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.Infrastructure.Diagnostics;
using System.Web.Script.Serialization;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.FileManagerStatus.Core
{  
    /// <summary>
    /// The display field treats NeutralNotExecuted and ItemNotRelevantForPlugin as "nothing
    /// happened" when it picks the row whose status a cell shows.
    /// </summary>
    public enum PluginRowExecutionStatus
    {
        NeutralNotExecuted = 0,
        Successful = 1,
        Failed = 2,
        FailedButFixedByUser = 3,
        ItemNotRelevantForPlugin = 4
    }

    public enum ChangeHistoryEntryType
    {
        Custom = 0,
        Checkedout = 1,
        Checkedin = 2,
        ListItemColumnChanged = 3,
        Filenamechanged = 4,
        StatusChanged = 5,
        UserChanged = 6,
        ItemMovedToOtherFolder = 7,
        ItemMovedToOhterLib = 8,
        ItemCopied = 9,
        ItemCopiedToOhterLib = 10,
        ItemDeleted = 11,
        OriginItemDeleted = 12
    }

    [Serializable]
    public enum ActionType 
    { 
        ClientSidePageReloadWithin10Sec = 0, 
        ClientSidePageReloadWhenCheckedInAndRSFailed = 1,
        ClientSidePageReloadWhenStatusNotUpToDate = 2
    }

}
