/*
 * Serializable record of one change: who made it, its type or custom type, the old and new values
 * with a reference, and whether it succeeded.
 */
using System;
using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.FileManagerStatus.Core
{
    [Serializable]
    public class ChangeHistoryEntry
    {
        public ChangeHistoryEntry()
        {
            // Each instance made through this constructor gets a new unique id; a serializer that
            // sets the property later replaces it.
            IdHistoryEntry = Guid.NewGuid();
        }

        public Guid IdHistoryEntry { get; set; }


        public Guid Changer { get; set; }


        public ChangeHistoryEntryType Type { get; set; }

        public string CustomChangeType { get; set; }

        public string ChangeValueRef { get; set; }

        public string ChangeOldValue { get; set; }
        public string ChangeNewValue { get; set; }

        public bool Successfull { get; set; }
    }
}
