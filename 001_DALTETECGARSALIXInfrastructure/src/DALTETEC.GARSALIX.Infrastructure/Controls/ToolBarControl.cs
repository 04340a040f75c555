/*
 * ToolBar subtype that gets its own default style and changes how items are matched to containers
 * whenever an ItemTemplate is set.
 */
using System.Windows;
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    public class ToolBarControl : ToolBar
    {
        static ToolBarControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ToolBarControl), new FrameworkPropertyMetadata(typeof(ToolBarControl)));
        }
        
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Returning false while an ItemTemplate exists makes every item get a generated
            // container, so the template also applies to items that are themselves elements.
            if (this.ItemTemplate != null)
                return false;

            return base.IsItemItsOwnContainerOverride(item);
        }
    }
}
