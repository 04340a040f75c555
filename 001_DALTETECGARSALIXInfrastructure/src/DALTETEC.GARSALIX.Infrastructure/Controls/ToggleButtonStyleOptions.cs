/*
 * Declares attached brush properties that can be set on any element, such as a toggle button, so
 * that a shared template can pick colours for normal, hover, checked, checked-hover and pressed
 * states and for the foreground and icon. Each value defaults to null and is marked AffectsRender,
 * so changing it redraws the element it is attached to. The static Get and Set pairs are the
 * accessors XAML uses to read and write attached properties.
 */
using System.Windows;
using System.Windows.Media;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    /// <summary>
    /// Holds only static registrations and accessors; no instance is needed.
    /// </summary>
    public class ToggleButtonStyleOptions
    {
        /// <summary>
        /// Registered with this class as owner but attachable to any DependencyObject; the value is
        /// null when not set.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.RegisterAttached("Background", typeof(Brush), typeof(ToggleButtonStyleOptions),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty HoverBackgroundProperty =
            DependencyProperty.RegisterAttached("HoverBackground", typeof(Brush), typeof(ToggleButtonStyleOptions),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty CheckedBackgroundProperty =
            DependencyProperty.RegisterAttached("CheckedBackground", typeof(Brush), typeof(ToggleButtonStyleOptions),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty CheckedHoverBackgroundProperty =
            DependencyProperty.RegisterAttached("CheckedHoverBackground", typeof(Brush), typeof(ToggleButtonStyleOptions),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty PressedBackgroundProperty =
            DependencyProperty.RegisterAttached("PressedBackground", typeof(Brush), typeof(ToggleButtonStyleOptions),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Foreground and IconBrush use the same metadata as the backgrounds: AffectsRender rather
        /// than AffectsMeasure, since a brush change alters colour but not size.
        /// </summary>
        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.RegisterAttached("Foreground", typeof(Brush), typeof(ToggleButtonStyleOptions),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Follows the same pattern as the others: Brush-typed, with a null default and
        /// AffectsRender.
        /// </summary>
        public static readonly DependencyProperty IconBrushProperty = DependencyProperty.RegisterAttached("IconBrush", 
            typeof(Brush), typeof(ToggleButtonStyleOptions),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Returns null when nothing is set, since the default is null.
        /// </summary>
        public static Brush GetBackground(DependencyObject target)
        {
            return target.GetValue(BackgroundProperty) as Brush;
        }

        /// <summary>
        /// target must not be null, because calling SetValue on a null reference throws
        /// NullReferenceException.
        /// </summary>
        public static void SetBackground(DependencyObject target, Brush value)
        {
            target.SetValue(BackgroundProperty, value);
        }

        /// <summary>
        /// Every getter and setter below follows the same shape, and a null target throws in both.
        /// </summary>
        public static Brush GetHoverBackground(DependencyObject target)
        {
            return target.GetValue(HoverBackgroundProperty) as Brush;
        }

        public static void SetHoverBackground(DependencyObject target, Brush value)
        {
            target.SetValue(HoverBackgroundProperty, value);
        }

        public static Brush GetCheckedBackground(DependencyObject target)
        {
            return target.GetValue(CheckedBackgroundProperty) as Brush;
        }

        public static void SetCheckedBackground(DependencyObject target, Brush value)
        {
            target.SetValue(CheckedBackgroundProperty, value);
        }

        public static Brush GetCheckedHoverBackground(DependencyObject target)
        {
            return target.GetValue(CheckedHoverBackgroundProperty) as Brush;
        }

        public static void SetCheckedHoverBackground(DependencyObject target, Brush value)
        {
            target.SetValue(CheckedHoverBackgroundProperty, value);
        }

        public static Brush GetPressedBackground(DependencyObject target)
        {
            return target.GetValue(PressedBackgroundProperty) as Brush;
        }

        public static void SetPressedBackground(DependencyObject target, Brush value)
        {
            target.SetValue(PressedBackgroundProperty, value);
        }

        public static Brush GetForeground(DependencyObject target)
        {
            return target.GetValue(ForegroundProperty) as Brush;
        }

        public static void SetForeground(DependencyObject target, Brush value)
        {
            target.SetValue(ForegroundProperty, value);
        }

        /// <summary>
        /// Returns null for elements where no icon brush was attached.
        /// </summary>
        public static Brush GetIconBrush(DependencyObject target)
        {
            return target.GetValue(IconBrushProperty) as Brush;
        }

        public static void SetIconBrush(DependencyObject target, Brush value)
        {
            target.SetValue(IconBrushProperty, value);
        }
    }
}
