/*
 * Resolves the web proxy to use for a target address, given either as a string or as a Uri.
 */
using System;
using System.Net;

namespace DALTETEC.GARSALIX.SharePoint
{
    public interface IWebProxyLocator
    {
        IWebProxy GetWebProxy(string url);
        IWebProxy GetWebProxy(Uri uri);
    }
}
