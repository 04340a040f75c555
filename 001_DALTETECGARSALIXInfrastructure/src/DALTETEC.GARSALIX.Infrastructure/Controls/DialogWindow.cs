/*
 * Provides a frameless dialog window whose look comes entirely from a default style keyed to its
 * own type. That style's template draws the border and title bar and can bind to two extra values:
 * a short title string and an arbitrary element placed in the title bar. Both extra values default
 * to null.
 */
using System.Windows;
using System.Windows.Media;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    public class DialogWindow : Window
    {
        public static readonly DependencyProperty ShortTitleProperty =
            DependencyProperty.Register("ShortTitle", typeof(string), typeof(DialogWindow),
                new UIPropertyMetadata(null));

        public static readonly DependencyProperty TitleBarContentProperty =
            DependencyProperty.Register("TitleBarContent", typeof(FrameworkElement), typeof(DialogWindow),
                new UIPropertyMetadata(null));

        static DialogWindow()
        {
            // Points the default style key at DialogWindow, so WPF looks up a theme style for this
            // type instead of reusing the plain Window style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogWindow), new FrameworkPropertyMetadata(typeof(DialogWindow)));
        }

        public DialogWindow()
        {
            AllowsTransparency = true;
            Background = new SolidColorBrush(Colors.Transparent);
            WindowStyle = WindowStyle.None;
        }

        public string ShortTitle
        {
            get { return GetValue(ShortTitleProperty) as string; }
            set { SetValue(ShortTitleProperty, value); }
        }

        public FrameworkElement TitleBarContent
        {
            get { return GetValue(TitleBarContentProperty) as FrameworkElement; }
            set { SetValue(TitleBarContentProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
    }
}
