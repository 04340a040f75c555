namespace DALTETEC.GARSALIX.Infrastructure.Native
{
    /// <summary>
    /// Window message identifiers (winuser.h) the Outlook host window tracking reacts to.
    /// </summary>
    public enum WindowsMessage
    {
        WM_CREATE = 0x0001,
        WM_DESTROY = 0x0002,
        WM_ACTIVATE = 0x0006,
        WM_CLOSE = 0x0010,
        WM_NCDESTROY = 0x0082,
        WM_PARENTNOTIFY = 0x0210,
    }
}
