/*
 * Groups Win32 integer constants for window styles, show commands, system commands and window
 * messages, plus a nested hit-test enum, for use with native calls.
 */
namespace DALTETEC.GARSALIX.Infrastructure.Windows.Interop
{
    /// <summary>
    /// Win32 constants (window styles, show commands, system commands, window messages and hit-test codes).
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// A negative index for GetWindowLong and SetWindowLong that selects the window style;
        /// WS_VISIBLE is a bit within that style.
        /// </summary>
        public const int GWL_STYLE = -16;
        public const int WS_VISIBLE = 0x10000000;

        public const int SW_HIDE = 0;
        public const int SW_MAXIMIZE = 3;
        public const int SW_SHOWNOACTIVATE = 4;

        /// <summary>
        /// SC_ values arrive in WM_SYSCOMMAND's wParam. Windows uses its low four bits, so compare
        /// against wParam masked with 0xFFF0.
        /// </summary>
        public const int SC_SIZE = 0xF000;
        public const int SC_MOVE = 0xF010;
        public const int SC_MINIMIZE = 0xF020;
        public const int SC_MAXIMIZE = 0xF030;
        public const int SC_CLOSE = 0xF060;
        public const int SC_RESTORE = 0xF120;

        public const int WM_ACTIVATE = 0x0006;
        public const int WM_SETTEXT = 0x000C;
        public const int WM_WINDOWPOSCHANGING = 0x0046;
        public const int WM_WINDOWPOSCHANGED = 0x0047;
        public const int WM_SETICON = 0x0080;
        public const int WM_NCCALCSIZE = 0x0083;
        public const int WM_NCHITTEST = 0x0084;
        public const int WM_NCPAINT = 0x0085;
        public const int WM_NCACTIVATE = 0x0086;
        public const int WM_NCRBUTTONDOWN = 0x00A4;
        public const int WM_NCRBUTTONUP = 0x00A5;
        public const int WM_NCRBUTTONDBLCLK = 0x00A6;
        public const int WM_NCUAHDRAWCAPTION = 0x00AE;
        public const int WM_NCUAHDRAWFRAME = 0x00AF;
        public const int WM_SYSCOMMAND = 0x0112;

        /// <summary>
        /// Results of WM_NCHITTEST.
        /// </summary>
        public enum HitTest
        {
            /// <summary>
            /// Values a WM_NCHITTEST handler returns to say where the point lies.
            /// </summary>
            HTNOWHERE = 0,
            HTCLIENT = 1,
        }
    }
}
