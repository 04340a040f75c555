using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Providers.Adfs.Helpers
{
    /// <summary>
    /// WS-Trust (February 2005) contract of an ADFS security token service: issues a token for a request message.
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.xmlsoap.org/ws/2005/02/trust")]
    public interface IWSTrustFeb2005Contract
    {
        [OperationContract(AsyncPattern = true, Action = "http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue", ReplyAction = "http://schemas.xmlsoap.org/ws/2005/02/trust/RSTR/Issue")]
        IAsyncResult BeginIssue(Message request, AsyncCallback callback, object state);

        Message EndIssue(IAsyncResult asyncResult);
    }
}
