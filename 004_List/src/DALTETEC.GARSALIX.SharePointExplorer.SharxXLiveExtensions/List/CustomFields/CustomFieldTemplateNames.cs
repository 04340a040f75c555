/*
 * Holds the resource keys of the custom fields' cell templates, one per field kind. Each key
 * follows the pattern SharePointExplorer_SharxXLiveExtensions_<field>_CellTemplate. The keys are
 * static readonly fields rather than constants, so they are read at run time instead of being
 * copied into callers.
 */
using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields
{
  public static class CustomFieldTemplateNames
  {
    public static readonly string BravaViewerFieldCellTemplate = "SharePointExplorer_SharxXLiveExtensions_BravaViewerField_CellTemplate";
    public static readonly string DisplayValueAsIconFieldCellTemplate = "SharePointExplorer_SharxXLiveExtensions_DisplayValueAsIconField_CellTemplate";
    public static readonly string DisplayValueAsIcon2013FieldCellTemplate = "SharePointExplorer_SharxXLiveExtensions_DisplayValueAsIcon2013Field_CellTemplate";
    public static readonly string FileManagerStatusFieldCellTemplate = "SharePointExplorer_SharxXLiveExtensions_FileManagerStatusField_CellTemplate";
    public static readonly string IconFieldCellTemplate = "SharePointExplorer_SharxXLiveExtensions_IconField_CellTemplate";
    public static readonly string VizitDocIconFieldCellTemplate = "SharePointExplorer_SharxXLiveExtensions_VizitDocIconField_CellTemplate";
  }
}
