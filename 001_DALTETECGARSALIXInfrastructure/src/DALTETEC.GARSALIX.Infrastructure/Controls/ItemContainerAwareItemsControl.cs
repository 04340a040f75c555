using System.Windows;
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    /// <summary>
    /// An items control that wraps every item in a <see cref="ContentControl" /> container, so that the
    /// container style (<see cref="ItemsControl.ItemContainerStyle" />) can bind to the item.
    /// </summary>
    public class ItemContainerAwareItemsControl : ItemsControl
    {
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ContentControl;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ContentControl();
        }
    }
}
