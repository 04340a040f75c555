using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Controls
{
    /// <summary>
    /// Column in a <see cref="ListItemsContainerTableView"/> that contains the menu cell.
    /// </summary>
    public class ListItemsContainerTableViewMenuColumn : ListItemsContainerTableViewColumn
    {
        public ListItemsContainerTableViewMenuColumn(FrameworkElement owner)
        {
            this.CellTemplate = SelectCellTemplate(owner);
            // MaxWidth equals MinWidth, so the menu column is pinned to 45, which GetDesiredWidth
            // also reports.
            this.MinWidth = 45;
            this.MaxWidth = this.MinWidth;
            this.FixedWidth = double.NaN;
            this.Width = double.NaN;
        }

        /// <summary>
        /// Selects the cell template.
        /// </summary>
        /// <returns></returns>
        private DataTemplate SelectCellTemplate(FrameworkElement owner)
        {
            DataTemplate cellTemplate = new DataTemplate();

            // A null owner yields an empty DataTemplate with no visual tree.
            if (owner != null)
            {
                FrameworkElementFactory contentPresenterFactory = new FrameworkElementFactory(typeof(ContentPresenter));
                cellTemplate.VisualTree = contentPresenterFactory;

                // TryFindResource returns null when the key is missing, leaving the presenter
                // without a content template.
                object menuDataTemplate = owner.TryFindResource("MenuCellTemplate");
                contentPresenterFactory.SetValue(ContentPresenter.ContentTemplateProperty, menuDataTemplate);
                contentPresenterFactory.SetValue(ContentPresenter.ContentTemplateProperty, menuDataTemplate);
                contentPresenterFactory.SetValue(ContentPresenter.MarginProperty, new Thickness(0, 0, 0, 0));
            }

            return cellTemplate;
        }

        /// <summary>
        /// Returns the desired width. Will return NaN if 
        /// the desired width depends on the content.
        /// </summary>
        public override double GetDesiredWidth()
        {
            return MinWidth;
        }
    }
}
