namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    using System.Collections.ObjectModel;
    using System.Windows;

    /// <summary>
    /// An observable collection of elements, filled in XAML (e.g. the command box items of a dialog).
    /// </summary>
    public class FrameworkElementCollection : ObservableCollection<FrameworkElement>
    {
        public FrameworkElementCollection()
        { }
    }
}
