/*
 * Adds a WatermarkText string, empty by default, to the standard WPF text box; the control's own
 * default style, selected by the overridden style key, can display it as help text, and there is
 * no other behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    public class TextBox : System.Windows.Controls.TextBox
    {
        //watermark property, used to show a help text
        public static readonly DependencyProperty WatermarkTextProperty =
            DependencyProperty.Register("WatermarkText", typeof(string), typeof(TextBox), new UIPropertyMetadata(string.Empty));

        static TextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBox), new FrameworkPropertyMetadata(typeof(TextBox)));
        }

        public string WatermarkText
        {
            get { return GetValue(WatermarkTextProperty) as string; }
            set { SetValue(WatermarkTextProperty, value); }
        }
    }
}
