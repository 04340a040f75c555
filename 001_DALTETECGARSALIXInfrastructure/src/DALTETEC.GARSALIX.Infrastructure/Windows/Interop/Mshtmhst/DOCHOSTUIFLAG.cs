/*
 * Bit flags a host ORs into DOCHOSTUIINFO.dwFlags when MSHTML asks for host info. Each member is a
 * single distinct bit, so any combination can be passed.
 */
using System;

namespace DALTETEC.GARSALIX.Infrastructure.Windows.Interop.Mshtmhst
{
    /// <summary>
    /// DOCHOSTUIFLAG (mshtmhst.h): the user interface flags of <see cref="DOCHOSTUIINFO"/>.
    /// </summary>
    [Flags]
    public enum DOCHOSTUIFLAG
    {
        DISABLE_HELP_MENU = 0x00000002,
        DISABLE_SCRIPT_INACTIVE = 0x00000010,
        ENABLE_INPLACE_NAVIGATION = 0x00010000,
        IME_ENABLE_RECONVERSION = 0x00020000,
        THEME = 0x00040000,
        NO3DOUTERBORDER = 0x00200000,
        LOCAL_MACHINE_ACCESS_CHECK = 0x00800000,
        DISABLE_UNTRUSTEDPROTOCOL = 0x01000000,
        ENABLE_REDIRECT_NOTIFICATION = 0x04000000,
        DPI_AWARE = 0x40000000,
    }
}
