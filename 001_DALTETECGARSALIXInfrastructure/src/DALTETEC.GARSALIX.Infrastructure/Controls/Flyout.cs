/*
 * Popup subclass that positions itself against its placement target through a custom placement
 * callback driven by the FlyoutPlacement value, and wraps its content in a FlyoutContentContainer.
 * The constructor switches Placement to Custom and installs HorizontalCenterPlacementCallback.
 * When WPF places the popup, that callback first runs CalculateOffset, which shifts the horizontal
 * offset for right-aligned placements inside a narrow ScrollViewer, and then returns a single
 * placement point. OnInitialized runs after the child declared in XAML has been set, and moves
 * that child into the container.
 */
using System;
using System.Windows;
using DALTETEC.GARSALIX.Infrastructure.Extensions;
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    public class Flyout : System.Windows.Controls.Primitives.Popup
    {
        /// <summary>
        /// Defaults to BottomCenter. Any value the callback does not match explicitly also ends up
        /// at bottom center.
        /// </summary>
        public static readonly DependencyProperty FlyoutPlacementProperty = DependencyProperty.Register("FlyoutPlacement", typeof(FlyoutPopupPlacement), typeof(Flyout), new UIPropertyMetadata(FlyoutPopupPlacement.BottomCenter));

        static Flyout()
        {
            // Makes WPF look up the default style by the Flyout type key instead of the base Popup
            // key.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Flyout), new FrameworkPropertyMetadata(typeof(Flyout)));
        }

        public Flyout()
            : base()
        {
            this.AllowsTransparency = true;
            // With StaysOpen false, WPF closes the popup when the user clicks outside it.
            this.StaysOpen = false;
            // Custom placement makes WPF ask CustomPopupPlacementCallback for the position every
            // time it places the popup, so the callback assignment below is required for this mode
            // to work.
            this.Placement = System.Windows.Controls.Primitives.PlacementMode.Custom;
            this.PopupAnimation = System.Windows.Controls.Primitives.PopupAnimation.None;

            this.CustomPopupPlacementCallback = this.HorizontalCenterPlacementCallback;
        }
        
        public FlyoutPopupPlacement FlyoutPlacement
        {
            get
            {
                return ((FlyoutPopupPlacement)GetValue(FlyoutPlacementProperty));
            }
            set
            {
                SetValue(FlyoutPlacementProperty, value);
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            var originalChild = this.Child;
            // An element can have only one logical parent. The child must leave the popup's
            // logical tree before it can become the container's content; reassigning Child then
            // makes the container the popup's only child.
            this.RemoveLogicalChild(originalChild);

            FlyoutContentContainer container = new FlyoutContentContainer();
            container.Content = originalChild;
            this.Child = container;
        }

        /// <summary>
        /// Adjusts the offset when the target is wider than its enclosing scroll viewer
        /// </summary>
        private Point CalculateOffset(Size popupSize, Size targetSize, Point offset)
        {
            Point adjustedOffset = new Point(offset.X, offset.Y);

            if (this.PlacementTarget != null)
            {
                switch (this.FlyoutPlacement)
                {
                    case FlyoutPopupPlacement.TopRight:
                    case FlyoutPopupPlacement.BottomRight:

                        // try to find scroll bar first
                        var scrollViewer = PlacementTarget.GetParent<ScrollViewer>();
                        // X moves only when the target sits in a ScrollViewer whose viewport is
                        // narrower than the target. For example, a viewport of 300 and a target of
                        // 500 give X += -200, which pulls right-aligned popups back toward the
                        // visible area. Y is never changed here.
                        if (scrollViewer != null)
                        {
                            var scrollViewerWidth = scrollViewer.ViewportWidth;
                            if (scrollViewerWidth < targetSize.Width)
                            {
                                adjustedOffset.X = adjustedOffset.X + (scrollViewerWidth - targetSize.Width);
                            }
                        }
                        break;
                }
            }

            return adjustedOffset;
        }

        public System.Windows.Controls.Primitives.CustomPopupPlacement[] HorizontalCenterPlacementCallback(Size popupSize, Size targetSize, Point offset)
        {
            // Points returned by this callback are relative to the placement target's top-left
            // corner. Here X already includes any shift added by CalculateOffset.
            offset = CalculateOffset(popupSize, targetSize, offset);

            if (this.FlyoutPlacement == FlyoutPopupPlacement.BottomCenter)
            {
                // Centers the popup under the target. A target 200 wide and a popup 120 wide give
                // x = 100 - 60 = 40; with a target height of 40 and offset.Y of 0, y = 34.
                var x = targetSize.Width / 2d - popupSize.Width / 2d;
                var y = targetSize.Height - offset.Y - 6;

                var customPlacement = new System.Windows.Controls.Primitives.CustomPopupPlacement(new Point(x, y), System.Windows.Controls.Primitives.PopupPrimaryAxis.Horizontal);
                return new System.Windows.Controls.Primitives.CustomPopupPlacement[]
                {
                    customPlacement
                };
            }

            if (this.FlyoutPlacement == FlyoutPopupPlacement.BottomLeft)
            {
                // Left edges line up, moved only by the flyout's own left margin. The vertical
                // position follows the target's bottom edge, shifted by offset.Y and Margin.Top.
                var x = 0d + this.Margin.Left;
                var y = targetSize.Height - offset.Y + this.Margin.Top;

                var customPlacement = new System.Windows.Controls.Primitives.CustomPopupPlacement(new Point(x, y), System.Windows.Controls.Primitives.PopupPrimaryAxis.Horizontal);
                return new System.Windows.Controls.Primitives.CustomPopupPlacement[]
                {
                    customPlacement
                };

            }

            if (this.FlyoutPlacement == FlyoutPopupPlacement.BottomRight)
            {
                // Right edges line up. A target 200 wide, a popup 120 wide, and zero margin and
                // offset give x = 80; a positive Margin.Right or offset.X pushes the popup further
                // right.
                var x = targetSize.Width - popupSize.Width + this.Margin.Right + offset.X;
                var y = targetSize.Height - offset.Y + this.Margin.Top;

                var customPlacement = new System.Windows.Controls.Primitives.CustomPopupPlacement(new Point(x, y), System.Windows.Controls.Primitives.PopupPrimaryAxis.Horizontal);
                return new System.Windows.Controls.Primitives.CustomPopupPlacement[]
                {
                    customPlacement
                };
            }

            if (this.FlyoutPlacement == FlyoutPopupPlacement.TopRight)
            {
                var x = targetSize.Width - popupSize.Width + 6;
                // Subtracting the popup height lifts the popup upward. A target height of 40, a
                // popup height of 80 and an offset.Y of 0 give y = 40 - 6 - 80 = -46.
                var y = targetSize.Height - offset.Y - 6 - popupSize.Height;

                var customPlacement = new System.Windows.Controls.Primitives.CustomPopupPlacement(new Point(x, y), System.Windows.Controls.Primitives.PopupPrimaryAxis.Horizontal);
                return new System.Windows.Controls.Primitives.CustomPopupPlacement[]
                {
                    customPlacement
                };
            }

            if (this.FlyoutPlacement == FlyoutPopupPlacement.RightTop)
            {
                // Places the popup beside the target's right edge, with its top set from offset.Y
                // and Margin.Top rather than from the target height.
                var x = targetSize.Width + this.Margin.Right + offset.X - 6;
                var y = offset.Y - 6 + this.Margin.Top;

                var customPlacement = new System.Windows.Controls.Primitives.CustomPopupPlacement(new Point(x, y), System.Windows.Controls.Primitives.PopupPrimaryAxis.Horizontal);
                return new System.Windows.Controls.Primitives.CustomPopupPlacement[]
                {
                    customPlacement
                };
            }

            // default as bottom center
            var defaultX = targetSize.Width / 2d - popupSize.Width / 2d;
            var defaultY = targetSize.Height - offset.Y - 6;

            var defaultCustomPlacement = new System.Windows.Controls.Primitives.CustomPopupPlacement(new Point(defaultX, defaultY), System.Windows.Controls.Primitives.PopupPrimaryAxis.Horizontal);
            return new System.Windows.Controls.Primitives.CustomPopupPlacement[]
            {
                defaultCustomPlacement
            };
        }
    }
}
