/*
 * Describes a list column recognized by its JSLink attribute and turns each cell into a
 * BravaFieldCellDisplayValue holding a cell image, tooltip, thumbnail URL and viewer URL. The
 * constructor and CheckIfFieldIsBravaViewerField both derive the layouts folder from the server's
 * major version, so detection and URL building agree. GetDisplayValue reads the cell image through
 * the view's resource cache and downloads it only on a miss.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Runtime.Caching;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.Brava
{
  public class BravaViewerField : CustomFieldBase
  {
    public BravaViewerField(ISPList spList, XmlNode xmlField)
      : base(spList, xmlField)
    {
      TypeName = CustomFieldTypeNames.BravaViewerField;

      IgcFolderUrl = GetIgcFolderUrl(spList);
    }

    public string IgcFolderUrl { get; private set; }

    /// <summary>
    /// A major version below 15, e.g. 14, gives /_layouts/Igc; 15 or above, e.g. 16, gives
    /// /_layouts/15/Igc.
    /// </summary>
    private static string GetIgcFolderUrl(ISPList spList)
    {
      string igcFolderUrl = null;

      if (spList.ServerSettings.ServerVersion.Major < 15)
      {
        igcFolderUrl = "/_layouts/Igc";
      }
      else
      {
        igcFolderUrl = "/_layouts/15/Igc";
      }

      return igcFolderUrl;
    }

    public static bool CheckIfFieldIsBravaViewerField(ISPList spList, XmlNode xmlField)
    {
      bool isBravaViewerField = false;

      XmlAttribute jslinkAttr = xmlField.Attributes["JSLink"];

      if (jslinkAttr != null)
      {
        string jslinkValue = jslinkAttr.Value;

        // Compared ignoring case against the folder plus /ViewColumn.js, e.g.
        // /_layouts/15/Igc/ViewColumn.js for version 15. A missing JSLink attribute leaves the
        // result false.
        if (jslinkValue.Equals(GetIgcFolderUrl(spList) + "/ViewColumn.js", StringComparison.InvariantCultureIgnoreCase))
        {
          isBravaViewerField = true;
        }
      }

      return isBravaViewerField;
    }

    public override object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
    {
      object displayValue = null;

      if (rawValue != null)
      {
        string serviceUrl = spList.NavigationModel.WebServiceContract.ServiceUrl;

        string cellImageUrl = "{0}{1}/IgcMarkups.aspx?list={{{2}}}&docid={{{3}}}&markupdocversion=1.0&ViewColumn=true";
        // The tripled braces emit literal braces around the value, so list={{{2}}} becomes
        // list={<list id>}. The view's InternalName fills docid, so the URL does not depend on the
        // item.
        cellImageUrl = string.Format(cellImageUrl, serviceUrl, IgcFolderUrl, spList.Id, spView.InternalName);

        // Try to get the cell image from the cache, else download it
        ISPResource cellImageResource = spView.ResourceProvider.Cache.Get(cellImageUrl, null) as ISPResource;

        if (cellImageResource == null)
        {
          cellImageResource = spView.ResourceProvider.DownloadData(cellImageUrl);
          //adding the image to the cache.
          if (cellImageResource != null)
          {
            // Cached under the full URL, which depends only on the list and the view, so later
            // cells of the same view reuse it without another download.
            spView.ResourceProvider.Cache.Add(cellImageUrl, cellImageResource, null);
          }
        }

        string cellTooltipText = "Open Brava! in New Window";

        // Get the URL for the thumbnail image
        string thumbnailImgUrl = "{0}/_vti_bin/IGC/SearchResultsService.svc/" +
                                 "GetThumbnailImageFromSPCacheUsingListAndItemId?" +
                                 "listId={1}&itemId={2}&NotAvailableImage=true";

        thumbnailImgUrl = string.Format(thumbnailImgUrl, serviceUrl, spList.Id, spItem.Id);

        // Create the viewer URL
        string viewerUrl = "{0}{1}/IgcViewHtml.aspx?list={{{2}}}&id={3}&From=Icon&RootFolder={4}&border=false";
        viewerUrl = string.Format(viewerUrl, serviceUrl, IgcFolderUrl, spList.Id, spItem.Id, spList.AbsoluteUrl);

        // No display value is built when rawValue is null or the cell image could not be obtained;
        // the method then returns null.
        if (cellImageResource != null)
        {
          displayValue = new BravaFieldCellDisplayValue()
          {
            CellImageResource = cellImageResource,
            CellTooltipText = cellTooltipText,
            ThumbnailImageUrl = thumbnailImgUrl,
            ViewerUrl = viewerUrl
          };
        }
      }

      return displayValue;
    }
  }
}
