/*
 * Defines how callers obtain configured web service proxies, clients and raw web requests for a
 * contract. Each call takes a cancellation token, plus pre-authentication and credential-prompting
 * flags that both default to true. A failed call's exception can be handed back through
 * TryHandleServiceException.
 */
using System.Threading;
using System;
using System.Net;
using DALTETEC.GARSALIX.SharePoint.WebServices;

namespace DALTETEC.GARSALIX.SharePoint
{
    public interface IWebServiceLocator
    {
        T GetService<T>(IWebServiceContract webServiceContract, CancellationToken cancellationToken, bool preAuthenticate = true, bool promptForCredentials = true) where T : new();
        WebServices.WebServiceClient GetServiceClient(IWebServiceContract webServiceContract, CancellationToken cancellationToken, bool preAuthenticate = true, bool promptForCredentials = true);
        WebRequest GetWebRequest(IWebServiceContract webServiceContract, string url, CancellationToken cancellationToken, bool preAuthenticate = true, bool promptForCredentials = true);
        /// <summary>
        /// Returns a bool so the caller can tell whether the locator dealt with the exception.
        /// </summary>
        bool TryHandleServiceException(IWebServiceContract webServiceContract, Exception exception);
    }
}
