namespace DALTETEC.GARSALIX.SharePoint.Client.Controls.Browser.Native
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// IServiceProvider (servprov.h): the COM service lookup MSHTML uses on its site, e.g. to get IAuthenticate.
    /// </summary>
    [ComImport]
    [Guid("6D5140C1-7436-11CE-8034-00AA006009FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IServiceProvider
    {
        /// <summary>
        /// PreserveSig hands the HRESULT back as a value instead of throwing, so E_NOINTERFACE
        /// reaches MSHTML as a normal answer.
        /// </summary>
        [PreserveSig]
        int QueryService(ref Guid guidService, ref Guid riid, ref IntPtr ppvObject);
    }
}
