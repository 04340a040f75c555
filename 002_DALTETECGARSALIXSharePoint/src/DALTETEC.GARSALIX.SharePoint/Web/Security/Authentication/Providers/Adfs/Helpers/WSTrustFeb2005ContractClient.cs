/*
 * WCF client for the WS-Trust Feb 2005 Issue operation using the asynchronous Begin/End pattern.
 * Both methods forward directly to the channel that ClientBase opens from the given binding and
 * endpoint address.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Providers.Adfs.Helpers
{
    public class WSTrustFeb2005ContractClient : ClientBase<IWSTrustFeb2005Contract>, IWSTrustFeb2005Contract
    {
        public WSTrustFeb2005ContractClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        { }

        #region IWSTrustFeb2005Contract Members

        public IAsyncResult BeginIssue(Message request, AsyncCallback callback, object state)
        {
            return this.Channel.BeginIssue(request, callback, state);
        }

        /// <summary>
        /// The asyncResult must be the one returned by BeginIssue on this same client.
        /// </summary>
        public Message EndIssue(IAsyncResult asyncResult)
        {
            return this.Channel.EndIssue(asyncResult);
        }

        #endregion
    }
}
