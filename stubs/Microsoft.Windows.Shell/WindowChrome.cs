// Stand-in for Microsoft.Windows.Shell.WindowChrome of the WPF Shell Integration Library (Microsoft.Windows.Shell.dll),
// which is not served here. The Outlook add-in only creates one to load the assembly early, so it has no members.
using System.Windows;

namespace Microsoft.Windows.Shell
{
    /// <summary>
    /// Describes the non-client area of a window.
    /// </summary>
    public class WindowChrome : Freezable
    {
        protected override Freezable CreateInstanceCore()
        {
            return new WindowChrome();
        }
    }
}
