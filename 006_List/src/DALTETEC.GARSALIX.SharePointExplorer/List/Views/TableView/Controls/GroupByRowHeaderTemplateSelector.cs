using System.Windows;
using System.Windows.Controls;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Controls
{
    /// <summary>
    /// Chooses the header of a group row (ItemGroupViewModel): the template the field template providers give for the
    /// group's field (IListFieldTemplateProviderService.GetGroupByRowHeaderTemplate), else the table view's
    /// "GroupByRowHeaderTemplate" (TableViewTemplates.xaml).
    /// </summary>
    public class GroupByRowHeaderTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var group = item as ItemGroupViewModel;
            var element = container as FrameworkElement;

            // Items that are not groups, and containers that are not FrameworkElements, are left
            // to the base selector.
            if (group == null || element == null)
            {
                return base.SelectTemplate(item, container);
            }

            DataTemplate dataTemplate;
            bool canHandleMouseClickEvents;
            var templateProvider = ServiceLocator.Current.GetInstance<IListFieldTemplateProviderService>();
            // The providers may leave dataTemplate null, and the table view's resource is then
            // used.
            templateProvider.GetGroupByRowHeaderTemplate(group.View.List.SPList, group.View.SPView, group.GroupByField.Field, out dataTemplate, out canHandleMouseClickEvents);

            // FindResource throws if no "GroupByRowHeaderTemplate" resource can be found from the
            // element.
            return dataTemplate ?? element.FindResource("GroupByRowHeaderTemplate") as DataTemplate;
        }
    }
}
