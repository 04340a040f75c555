/*
 * Holds the explorer task pane's dock position, width, height and visibility as a data contract,
 * and stores it as JSON in one registry string value. Save writes that value and Load reads it
 * back.
 */
using System.Runtime.Serialization;

using DALTETEC.GARSALIX.Infrastructure.Serialization;
using DALTETEC.GARSALIX.Infrastructure.Windows.Registry;

namespace DALTETEC.GARSALIX.Outlook
{
    [DataContract]
    public class ExplorerTaskPaneInfo
    {
        public ExplorerTaskPaneInfo()
        {
        }

        public ExplorerTaskPaneInfo(string dockPosition, int width, int height, bool visibility)
        {
            DockPosition = dockPosition;
            Width = width;
            Height = height;
            Visibility = visibility;
        }


        [DataMember]
        public string DockPosition { get; set; }

        [DataMember]
        public int Width { get; set; }

        [DataMember]
        public int Height { get; set; }

        [DataMember]
        public bool Visibility { get; set; }


        #region Members
        /// <summary>
        /// The JSON produced here is exactly the text Save writes to the registry.
        /// </summary>
        public override string ToString()
        {
            return JsonSerializationHelper.Serialize(this);
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Registry key name.
        /// </summary>
        private const string RegistryCacheKeyName = "TaskPane";

        /// <summary>
        /// Registry value name.
        /// </summary>
        private const string RegistryCacheValueName = "Navigation";

        /// <summary>
        /// Any error is ignored, including the one thrown when taskPaneInfo is null, in which case
        /// nothing is written.
        /// </summary>
        public static void Save(ExplorerTaskPaneInfo taskPaneInfo)
        {
            try
            {
                string value = taskPaneInfo.ToString();

                RegistryHelper.SetStringValue(RegistryCacheKeyName, RegistryCacheValueName, value);
            }
            catch { }
        }

        /// <summary>
        /// Returns null when the value is missing, blank or cannot be deserialized, so callers must
        /// supply their own defaults.
        /// </summary>
        public static ExplorerTaskPaneInfo Load()
        {
            ExplorerTaskPaneInfo result = null;

            try
            {
                string value = RegistryHelper.GetStringValue(RegistryCacheKeyName, RegistryCacheValueName, string.Empty);

                if (!string.IsNullOrWhiteSpace(value))
                {
                    result = JsonSerializationHelper.DeSerialize<ExplorerTaskPaneInfo>(value);
                }
            }
            catch { }

            return result;
        }
        #endregion
    }
}
