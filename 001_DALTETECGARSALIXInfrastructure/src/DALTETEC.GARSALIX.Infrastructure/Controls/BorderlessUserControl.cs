using System.Windows;
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    /// <summary>
    /// A user control drawn without border, padding or focus rectangle, for views that fill their host.
    /// </summary>
    public class BorderlessUserControl : UserControl
    {
        static BorderlessUserControl()
        {
            BorderThicknessProperty.OverrideMetadata(typeof(BorderlessUserControl), new FrameworkPropertyMetadata(new Thickness(0)));
            PaddingProperty.OverrideMetadata(typeof(BorderlessUserControl), new FrameworkPropertyMetadata(new Thickness(0)));
            FocusVisualStyleProperty.OverrideMetadata(typeof(BorderlessUserControl), new FrameworkPropertyMetadata(null));
        }
    }
}
