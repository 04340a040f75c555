/*
 * Holds the three values a document icon cell shows: a main image resource, an overlay image
 * resource and the tooltip text.
 */
using System;
using System.Collections.Generic;

using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Fields
{
    public class DocIconFieldCellDisplayValue
    {
        public ISPResource ImageResource { get; set; }

        public ISPResource ImageOverlayResource { get; set; }

        public String TooltipText { get; set; }
    }
}
