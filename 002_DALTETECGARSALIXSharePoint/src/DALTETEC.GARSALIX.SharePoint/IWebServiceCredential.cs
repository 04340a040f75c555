/*
 * Holds a username and a password as native pointers, must be disposed, and converts them to a
 * NetworkCredential on request.
 */
using System;
using System.Net;

namespace DALTETEC.GARSALIX.SharePoint
{
    public interface IWebServiceCredential : IDisposable
    {
        IntPtr Username { get; set; }
        IntPtr Password { get; set; }
        NetworkCredential GetNetworkCredential();
    }
}
