// Stand-in for Microsoft.Windows.Shell.SystemParameters2 of the WPF Shell Integration Library (Microsoft.Windows.Shell.dll),
// which is not served here. The project only names the type (a using alias in Controls/Window.cs), so it has no members.
namespace Microsoft.Windows.Shell
{
    /// <summary>
    /// System parameters of the Windows shell that WPF's SystemParameters does not expose.
    /// </summary>
    public class SystemParameters2
    {
    }
}
