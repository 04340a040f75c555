/*
 * Empty ContentControl subtype; Flyout wraps the original child of each popup in it.
 */
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    public class FlyoutContentContainer : ContentControl
    {
    }
}
