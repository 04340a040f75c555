/*
 * A user control that exposes one bindable Text string; the static constructor points the default
 * style key at ProgressBox itself, so the control's look comes from a theme style keyed by that
 * type rather than from the UserControl style.
 */
using System.Windows;
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
   public class ProgressBox : UserControl
   {
      static ProgressBox()
      {
         FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ProgressBox),
            new FrameworkPropertyMetadata(typeof(ProgressBox)));
      }

      public ProgressBox()
      {
      }

      /// <summary>
      /// Text defaults to null, so the control shows no text until a value is set or bound.
      /// </summary>
      public static readonly DependencyProperty TextProperty =
          DependencyProperty.Register("Text", typeof(string), typeof(ProgressBox), new PropertyMetadata(null));

      public string Text
      {
         get { return (string)GetValue(TextProperty); }
         set { SetValue(TextProperty, value); }
      }
   }
}
