/*
 * Stacks overflowed toolbar items in one column. MeasureOverride takes the widest child and adds
 * up the child heights, and ArrangeOverride places each child below the one before it at its
 * desired size. The size worked out during measure is kept in a field and returned again from
 * arrange, so arrange relies on a measure pass having run first.
 */
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    /// <summary>
    /// This is a panel that will be shown when the overflow item is clicked.  
    /// 
    /// It will show all the items that are in the current overflow collection.
    /// It is a vertical panel that will have the same orientation of the 
    /// owning toolbar.
    /// </summary>
    public class ToolBarControlOverflowPanel : System.Windows.Controls.Primitives.ToolBarOverflowPanel
    {
        /// <summary>
        /// Zero on every side, so each padding term in both passes adds nothing; a non-zero value
        /// would add space around every child in the measured and arranged layout alike.
        /// </summary>
        static readonly Thickness ElementPadding = new Thickness(0);

        Size _panelSize;

        protected override Size MeasureOverride(Size constraint)
        {
            //provides measured size
            base.MeasureOverride(constraint);

            // Reset on every measure pass so sizes from an earlier pass never carry over.
            _panelSize = new Size();

            for (int i = 0; i < Children.Count; i++)
            {
                UIElement child = Children[i];
                Size size = child.DesiredSize;

                // Example: children of 80x20 and 120x24 give a panel size of 120 wide and 44 high.
                _panelSize.Width = System.Math.Max(size.Width +
                    ElementPadding.Left + ElementPadding.Right, _panelSize.Width);
                _panelSize.Height +=
                    size.Height + ElementPadding.Top + ElementPadding.Bottom;
            }

            return _panelSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            double offsetY = 0;
            double offsetX = ElementPadding.Left;
            // Every child starts from the same x, the largest left margin among the children. Its
            // own non-negative left margin and any TranslateTransform X offset are then
            // subtracted. Example: margins 10 and 4 give x = 0 for the first child and x = 6 for
            // the second.
            double maxLeftMargin = 0;
            for (int i = 0; i < Children.Count; i++)
                if (Children[i] is FrameworkElement)
                    maxLeftMargin = System.Math.Max(maxLeftMargin, ((FrameworkElement)Children[i]).Margin.Left);
            offsetX = maxLeftMargin;
            for (int i = 0; i < Children.Count; i++)
            {
                offsetY += ElementPadding.Top;

                UIElement child = Children[i];
                Size size = child.DesiredSize;
                FrameworkElement fe = child as FrameworkElement;
                if (fe != null)
                {
                    offsetX -= (fe.Margin.Left < 0 ? 0 : fe.Margin.Left);
                    if (fe.RenderTransform != null)
                    {
                        var translataion = fe.RenderTransform as TranslateTransform;
                        if (translataion != null)
                        {
                            offsetX -= translataion.X;
                        }
                    }
                    // Only FrameworkElement children are arranged, but every child's height still
                    // moves offsetY down.
                    child.Arrange(new Rect(offsetX, offsetY, size.Width, size.Height));
                }
                offsetY += ElementPadding.Bottom + size.Height;
                // Restore the shared starting x so one child's margin or translation does not
                // shift the next child.
                offsetX = maxLeftMargin;
            }
            // Returns the measured size whatever arrangeBounds is.
            return _panelSize;
        }
    }
}
