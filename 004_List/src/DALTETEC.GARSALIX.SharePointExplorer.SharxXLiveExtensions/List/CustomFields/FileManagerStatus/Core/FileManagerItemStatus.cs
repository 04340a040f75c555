/*
 * Records one item's status: per-plugin row entries, a last-change time and three state values,
 * namely the plugin holding an exclusive lock, the plugin in critical progress, and an ignore
 * flag. The underscore properties are what XML and JavaScript serializers store. The wrapper
 * properties are excluded from both and stamp LastChange on every set. ExclusiveLocked and
 * InCriticalProgress are derived from the stored ids.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Xml.Serialization;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.FileManagerStatus.Core {
    /// <summary>
    /// Defines the item status object. 
    /// It holds information about all plugin specific data for each item that is passed in the item filter.
    /// </summary>
    [Serializable]
    public class FileManagerItemStatus {

        public FileManagerItemStatus() {
            RowStatusPlugins = new List<PluginRowStatus>();

            _exclusiveLockByIdPlugin = null;
            _criticalProgressByIdPlugin = null;
            _ignoreItem = false;

            LastChange = DateTime.Now;
        }

        public List<PluginRowStatus> RowStatusPlugins { get; set; }

        public DateTime LastChange { get; set; }

        /// <summary>
        /// Public so serializers read and write it; assigning it directly leaves LastChange
        /// unchanged.
        /// </summary>
        public Guid? _exclusiveLockByIdPlugin { get; set; }

        public Guid? _criticalProgressByIdPlugin { get; set; }

        public bool _ignoreItem { get; set; }

        [XmlIgnore]
        [ScriptIgnore]
        public Guid? ExclusiveLockByIdPlugin {
            get { return _exclusiveLockByIdPlugin; }
            set {
                // Stamped on every assignment, even when the value is the same.
                LastChange = DateTime.Now;
                _exclusiveLockByIdPlugin = value;
            }
        }

        [XmlIgnore]
        [ScriptIgnore]
        public Guid? CriticalProgressByIdPlugin {
            get { return _criticalProgressByIdPlugin; }
            set {
                LastChange = DateTime.Now;
                _criticalProgressByIdPlugin = value;
            }
        }

        [XmlIgnore]
        [ScriptIgnore]
        public bool IgnoreItem {
            get { return _ignoreItem; }
            set {
                LastChange = DateTime.Now;
                _ignoreItem = value;
            }
        }

        [XmlIgnore]
        public bool ExclusiveLocked {
            get {
                if (ExclusiveLockByIdPlugin == null)
                    return false;

                // Guid.Empty counts as no lock, so both null and Guid.Empty give false.
                return !ExclusiveLockByIdPlugin.Equals(Guid.Empty);

            }
        }

        [XmlIgnore]
        public bool InCriticalProgress {
            get {
                if (CriticalProgressByIdPlugin == null)
                    return false;

                return !CriticalProgressByIdPlugin.Equals(Guid.Empty);
            }
        }
    }
}
