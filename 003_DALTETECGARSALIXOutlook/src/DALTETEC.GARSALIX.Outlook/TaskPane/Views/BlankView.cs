/*
 * An empty WPF Border subclass that adds no members or content of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.Outlook.TaskPane.Views
{
    public class BlankView:Border
    {
        public BlankView()
        {
        }
    }
}
