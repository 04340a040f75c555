/*
 * Names a few window messages so MSG.message reads as a value; the numbers equal the native WM_
 * constants.
 */
namespace DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinUser
{
    /// <summary>
    /// Window message identifiers.
    /// </summary>
    public enum WM
    {
        SETICON = 0x0080,
        NCLBUTTONDOWN = 0x00A1,
        NCUAHDRAWCAPTION = 0x00AE,
        NCUAHDRAWFRAME = 0x00AF,
        CHAR = 0x0102,
        EXITSIZEMOVE = 0x0232,
    }
}
