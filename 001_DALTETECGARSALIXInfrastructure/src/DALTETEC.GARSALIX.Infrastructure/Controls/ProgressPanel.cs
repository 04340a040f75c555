/*
 * UserControl that exposes a bindable Text dependency property, which defaults to null. Its static
 * constructor overrides the default style key, so WPF resolves the control's default style by the
 * ProgressPanel type instead of by UserControl.
 */
using System.Windows;
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    public class ProgressPanel : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ProgressPanel), new PropertyMetadata(null));
        static ProgressPanel()
        { 
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ProgressPanel), new FrameworkPropertyMetadata(typeof(ProgressPanel)));            
        }

        public string Text
        {
            get
            {
                return GetValue(TextProperty) as string;
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }
    }
}
