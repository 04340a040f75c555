/*
 * Plain holder for a cell's image resource and tooltip text. Unlike the other cell value classes
 * here, it raises no change notifications.
 */
using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePoint;
using DALTETEC.GARSALIX.SharePoint.Client;



namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.FileManagerStatus
{
    public class FileManagerStatusFieldCellDisplayValue
    {
        public ISPResource ImageResource { get; set; }

        public string TooltipText { get; set; }
    }

    
}
