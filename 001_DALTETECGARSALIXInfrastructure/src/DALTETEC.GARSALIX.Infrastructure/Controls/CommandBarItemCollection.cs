/*
 * Observable list of framework elements that raises change notifications as items are added or
 * removed.
 */
namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    using System.Collections.ObjectModel;
    using System.Windows;

    public class CommandBarItemCollection : ObservableCollection<FrameworkElement>
    {
        public CommandBarItemCollection()
        { }
    }
}
