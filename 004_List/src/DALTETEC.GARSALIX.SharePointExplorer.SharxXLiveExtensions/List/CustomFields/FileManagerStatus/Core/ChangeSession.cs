/*
 * Serializable record of one change session: each instance gets a new random Guid and an empty
 * history list, while Executed and ExecutionTriggerdBy keep their defaults until set.
 */
using System;
using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.FileManagerStatus.Core {
    [Serializable]
    public class ChangeSession {

        public ChangeSession() {
            HistoryValues = new List<ChangeHistoryEntry>();
            this.IdSession = Guid.NewGuid();
        }


        public Guid IdSession { get; set; }

        public DateTime Executed { get; set; }

        public string ExecutionTriggerdBy { get; set; }

        public List<ChangeHistoryEntry> HistoryValues { get; set; }

    }
}
