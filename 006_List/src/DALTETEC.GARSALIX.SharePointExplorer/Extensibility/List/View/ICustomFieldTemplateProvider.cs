/*
 * Contract returning WPF DataTemplates for a field within a given list and view through out
 * parameters: cell, column header, group-by row header and filter menu; the cell call also yields
 * a layout manager, and the group-by call reports whether its template can handle mouse clicks.
 */
using System.Windows;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.Extensibility.List.View
{
    public interface ICustomFieldTemplateProvider
    {
        void GetCellTemplate(ISPList spList, ISPView spView, ISPField spField, out DataTemplate dataTemplate, out ICustomFieldLayoutManager layoutManager);

        void GetColumnHeaderTemplate(ISPList spList, ISPView spView, ISPField spField, out DataTemplate dataTemplate);

        void GetGroupByRowHeaderTemplate(ISPList spList, ISPView spView, ISPField spField, out DataTemplate dataTemplate, out bool canHandleMouseClickEvents);

        void GetFilterMenuTemplate(ISPList spList, ISPView spView, ISPField spField, out DataTemplate dataTemplate);
    }
}
