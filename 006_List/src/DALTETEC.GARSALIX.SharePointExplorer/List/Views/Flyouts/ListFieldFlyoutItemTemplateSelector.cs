/*
 * Chooses the item template for the list field flyout. FilterViewModel items get the
 * "FilterDataTemplate" resource looked up from the container, UI elements get no template, and
 * everything else falls back to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.Flyouts
{
    public class ListFieldFlyoutItemTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = item as FrameworkElement;

            // An item that is already a FrameworkElement needs no template, so null is returned.
            if (element != null)
            {
                return null;
            }

            FrameworkElement containerElement = container as FrameworkElement;

            FilterViewModel viewModel = item as FilterViewModel;

            if (containerElement != null && viewModel != null)
            {
                return containerElement.FindResource("FilterDataTemplate") as DataTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
