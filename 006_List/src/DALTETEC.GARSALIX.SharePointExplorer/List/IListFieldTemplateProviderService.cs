/*
 * Supplies WPF data templates for a list field in a view: cell, column header, group-by row header
 * and filter menu. Each comes back through out parameters; the cell call also returns a layout
 * manager, and the group-by call reports whether its header can handle mouse clicks.
 */
using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePoint.Client;
using System.Windows;
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.List
{
    internal interface IListFieldTemplateProviderService
    {
        void GetCellTemplate(ISPList spList, ISPView spView, ISPField spField, out DataTemplate dataTemplate, out IListFieldLayoutManager layoutManager);
        void GetColumnHeaderTemplate(ISPList spList, ISPView spView, ISPField spField, out DataTemplate dataTemplate);
        void GetGroupByRowHeaderTemplate(ISPList spList, ISPView spView, ISPField spField, out DataTemplate dataTemplate, out bool canHandleMouseClickEvents);
        void GetFilterMenuTemplate(ISPList spList, ISPView spView, ISPField spField, out DataTemplate dataTemplate);
    }
}
