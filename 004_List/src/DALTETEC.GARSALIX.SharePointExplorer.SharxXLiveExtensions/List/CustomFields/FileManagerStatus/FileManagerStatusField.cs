/*
 * Defines a read-only list column that turns a serialized plugin status value into a status icon
 * plus tooltip. GetDisplayValue parses the raw value into FileManagerStatusFieldValue and picks
 * the plugin row that ran most recently. It can swap that row for the latest row of a plugin
 * listed in PluginInfos as hiding previous errors, then checks whether a plugin's next-step hint
 * should replace the error view. The chosen icon path is resolved against the list's service URL
 * and fetched through the view's resource provider cache. A value that cannot be parsed or is
 * marked ignored gives an empty string; any later exception or a missing image gives null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using System.Xml;
using System.Web.Script.Serialization;
using System.Web;
using DALTETEC.GARSALIX.Infrastructure.Diagnostics;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.FileManagerStatus.Core;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.FileManagerStatus.Controls;
using System.Windows.Controls;
using System.Windows;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.FileManagerStatus
{
    public class FileManagerStatusField : CustomFieldBase
    {
        #region Constructor 
        /// <summary>
        /// The column is created with filtering and sorting switched off, so users cannot filter or
        /// sort the list by it.
        /// </summary>
        public FileManagerStatusField(ISPList spList, XmlNode xmlField) :
            base(spList, xmlField)
        {
            TypeName = CustomFieldTypeNames.FileManagerStatusField;
            Serializer = new JavaScriptSerializer();
            Filterable = false;
            Sortable = false;
        }
        #endregion

        #region EFileManagerActions

        /// <summary>
        /// Known plugins, keyed by SharePoint feature id. SuccessExecHidesPrevErrors picks the rows
        /// that are considered as the latest error candidate, and Name prefixes the tooltip of a
        /// row fixed by the user. A row whose IdPlugin is absent here makes the lookup in
        /// GetDisplayValue throw, and the outer catch then returns null.
        /// </summary>
        public static readonly List<SimplePluginInfo> PluginInfos = new List<SimplePluginInfo>()
                {
                    new SimplePluginInfo()
                    {
                       IdSpFeature = new Guid("38212c6c-69a0-4bc1-a21f-042c9a8774c7"),
                       Name = @"Filename-Reader",
                       SuccessExecHidesPrevErrors = true
                    },
                    new SimplePluginInfo()
                    {
                       IdSpFeature = new Guid("c01425c8-07cf-4576-b991-075944063596"),
                       Name = @"FileRenamer",
                       SuccessExecHidesPrevErrors = true
                    },
                    new SimplePluginInfo()
                    {
                       IdSpFeature = new Guid("ccdfbdfb-b01d-4e49-9d89-10fe2d4d5e28"),
                       Name = @"Validation",
                       SuccessExecHidesPrevErrors = false
                    }
                };

        #endregion

        #region Base Methods & Properties
        /// <summary>
        /// Delimiter that DecodeHtmlRawValue strips once from each end of a decoded value.
        /// </summary>
        internal readonly string VALUE_SEPARATOR = ";#";
        internal readonly string ROW_STATUS_PLUGINS_KEY = "RowStatusPlugins";
        internal readonly string ID_PLUGIN_KEY = "IdPlugin";
        internal readonly string NEXT_STEP_KEY = "NextStep";
        internal readonly string SHORT_STATUS_MESSAGE_KEY = "ShortStatusMessage";
        internal readonly string SHORT_MESSAGE_KEY = "ShortMessage";
        internal readonly string DETAIL_MESSAGE_KEY = "DetailMessage";
        internal readonly string STATUS_ICON_URL_KEY = "StatusIconUrl";

        public JavaScriptSerializer Serializer { get; set; }

        /// <summary>
        /// URL-decodes the value and removes one leading and one trailing ";#". For example,
        /// "%3B%23abc%3B%23" decodes to ";#abc;#" and comes back as "abc". A null input gives null.
        /// </summary>
        private string DecodeHtmlRawValue(object rawValue)
        {
            string result = null;

            if (rawValue != null)
            {
                result = HttpUtility.UrlDecode(rawValue.ToString());

                if (result.StartsWith(VALUE_SEPARATOR, StringComparison.CurrentCultureIgnoreCase))
                {
                    result = result.Remove(0, VALUE_SEPARATOR.Length);
                }

                if (result.EndsWith(VALUE_SEPARATOR, StringComparison.CurrentCultureIgnoreCase))
                {
                    result = result.Remove(result.Length - VALUE_SEPARATOR.Length, VALUE_SEPARATOR.Length);
                }
            }

            return result;
        }

        public override object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            object result = null;

            try
            {
                FileManagerStatusFieldValue parsedValue = null;

                try
                {
                    // A null raw value is parsed as an empty string. A parse failure gives an
                    // empty cell instead of null.
                    parsedValue = new FileManagerStatusFieldValue(rawValue == null ? string.Empty : rawValue.ToString());
                }
                catch (Exception)
                {
                    return string.Empty;
                }

                // Items flagged to be ignored get an empty cell before any plugin rows are
                // examined.
                if (parsedValue.Status.IgnoreItem) return string.Empty;

                // Rows without change sessions are dropped before sorting, so the inner First()
                // always has a session. Rows are ordered by their newest Executed time. The
                // not-executed and not-relevant statuses are filtered only after ordering, and the
                // result is null if no row remains.
                var lastExecutedRow = parsedValue.Status.RowStatusPlugins.Where(q => q.ChangeSessions != null && q.ChangeSessions.Count > 0).OrderByDescending(k => k.ChangeSessions.OrderByDescending(y => y.Executed).First().Executed).Where(t => t.Status != PluginRowExecutionStatus.ItemNotRelevantForPlugin && t.Status != PluginRowExecutionStatus.NeutralNotExecuted).FirstOrDefault();  // get last executed row status              

                //Get the last error from the plugins, which one is configured to hide the previous errors with success exectution
                var lastErrorRowStatus = parsedValue.Status.RowStatusPlugins.Where(t => PluginInfos.Any(k => k.IdSpFeature.Equals(t.IdPlugin) == true && k.SuccessExecHidesPrevErrors)).Where(q => q.ChangeSessions != null && q.ChangeSessions.Count > 0).OrderByDescending(k => k.ChangeSessions.OrderByDescending(y => y.Executed).First().Executed).Where(t => t.Status != PluginRowExecutionStatus.ItemNotRelevantForPlugin && t.Status != PluginRowExecutionStatus.NeutralNotExecuted).FirstOrDefault();  // get last executed row status              

                // Example: Validation ran last and succeeded, but Filename-Reader failed earlier
                // and is the latest row among the flagged plugins, so the Filename-Reader failure
                // is shown. If FileRenamer then succeeded after that failure, it becomes the
                // latest flagged row and the success stands.
                PluginRowStatus lastExecutedRowStatusToUse = lastExecutedRow;

                // Check if the last executed row was successful and if the last error is older than the last executed row
                if (lastExecutedRowStatusToUse != null && lastExecutedRowStatusToUse.Status == PluginRowExecutionStatus.Successful && lastErrorRowStatus != null && lastErrorRowStatus.Status != PluginRowExecutionStatus.Successful)
                {
                    lastExecutedRowStatusToUse = lastErrorRowStatus;
                }

                // Same ordering as the last executed row, except NeutralNotExecuted rows are kept
                // and only rows that carry a NextStep qualify.
                var lastExecutedRowWithNextStep = parsedValue.Status.RowStatusPlugins.Where(q => q.ChangeSessions != null && q.ChangeSessions.Count > 0).OrderByDescending(k => k.ChangeSessions.OrderByDescending(y => y.Executed).First().Executed).Where(t => t.Status != PluginRowExecutionStatus.ItemNotRelevantForPlugin && t.NextStep != null).FirstOrDefault(); // get last executed row with next step information


                string versionString = string.Empty;

                // Server major version 15 or higher inserts "/15" into the layouts path, giving
                // "{ServiceUrl}/_layouts/15/images/DALTETEC.Sharxx.FileManager.Main/". Older
                // servers get no version segment.
                if (spList.ServerSettings.ServerVersion.Major >= 15)
                {
                    versionString = "/15";
                }

                string gfxFolderServiceUrl = string.Format("{0}/_layouts{1}/images/DALTETEC.Sharxx.FileManager.Main/", spList.NavigationModel.WebServiceContract.ServiceUrl, versionString);

                // Defaults are kept when no next step applies and the chosen row is Successful or
                // absent.
                string tooltipText = "Status ok";
                string gfxPathToShow = gfxFolderServiceUrl + "IconOK.png";

                // Check if the last executed action has next step information

                bool ignoreNextStepBcsError = lastExecutedRowWithNextStep == null;

                // The next step is shown unless the chosen row Failed and the step does not set
                // OverrideErrorMessage. In that case the error view below is used instead.
                if (lastExecutedRowWithNextStep != null && lastExecutedRowStatusToUse != null && lastExecutedRowStatusToUse.Status == PluginRowExecutionStatus.Failed)
                {     
                    if (lastExecutedRowWithNextStep.NextStep.OverrideErrorMessage == false)
                    {
                        ignoreNextStepBcsError = true;
                    }
                }

                // The next step's message and icon replace the defaults. Its StatusIconUrl can be
                // absolute or relative, and it is resolved against the service URL further down.
                if (ignoreNextStepBcsError == false)
                {
                    tooltipText = lastExecutedRowWithNextStep.NextStep.ShortMessage;
                    gfxPathToShow = lastExecutedRowWithNextStep.NextStep.StatusIconUrl;
                }
                else
                {
                    // No usable next step, so show the error state of the last executed row

                    if (lastExecutedRowStatusToUse != null)
                    {
                        // First throws when the row's plugin id is not in PluginInfos. The outer
                        // catch turns that into a null result.
                        var lastExecutedPluginInfo = PluginInfos.First(t => t.IdSpFeature.Equals(lastExecutedRowStatusToUse.IdPlugin));

                        // Only Failed and FailedButFixedByUser change the defaults. Failed shows
                        // the row's own message, and a fix by the user adds the plugin name, as in
                        // "Validation: ...".
                        if (lastExecutedRowStatusToUse.Status == PluginRowExecutionStatus.Failed)
                        {
                            gfxPathToShow = gfxFolderServiceUrl + "Error.png";
                            tooltipText = lastExecutedRowStatusToUse.ShortStatusMessage;
                        }
                        else if (lastExecutedRowStatusToUse.Status == PluginRowExecutionStatus.FailedButFixedByUser)
                        {
                            gfxPathToShow = gfxFolderServiceUrl + "Warning.png";
                            tooltipText = lastExecutedPluginInfo.Name + ": " + lastExecutedRowStatusToUse.ShortStatusMessage;
                        }
                    }
                }


                // An empty or whitespace icon path, which is possible through a next step, leaves
                // the result null.
                if (!String.IsNullOrWhiteSpace(gfxPathToShow))
                {
                    // Use the path and get the resource

                    var gfxUrl = new Uri(new Uri(spList.NavigationModel.WebServiceContract.ServiceUrl), gfxPathToShow).ToString();

                    var resourceProvider = spView.ResourceProvider;

                    // The cache is keyed by the absolute icon URL, so each distinct icon is
                    // downloaded once and reused by later cells through the same provider.
                    var res = resourceProvider.Cache.Get(gfxUrl) as ISPResource;
                    
                    if (res == null)
                    {
                        res = resourceProvider.DownloadData(gfxUrl);
                            
                        resourceProvider.Cache.Add(gfxUrl, res, null);
                    }

                    // No cell value is created without an image resource; the cell then shows
                    // nothing, as in the error path.
                    if (res != null)
                    {
                        result = new FileManagerStatusFieldCellDisplayValue()
                        {
                            ImageResource = res,
                            TooltipText = tooltipText
                        };
                    }
                }
            }
            catch
            {
                // Any failure in selection, URL building or download gives null.
                result = null;
            }

            return result;
        }


        #endregion

    }
}
