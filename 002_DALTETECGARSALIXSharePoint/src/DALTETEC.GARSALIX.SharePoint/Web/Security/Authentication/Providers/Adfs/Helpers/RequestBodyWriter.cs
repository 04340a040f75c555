/*
 * Writes a WS-Trust RequestSecurityToken into a WCF message body by handing it to the supplied
 * WSTrustRequestSerializer. The body is declared unbuffered through base(false). Each
 * OnWriteBodyContents call serializes the stored request again with a fresh
 * WSTrustSerializationContext.
 */
using System;
using System.ServiceModel.Channels;
using System.Xml;
using Microsoft.IdentityModel.Protocols.WSTrust;
using DALTETEC.GARSALIX.Infrastructure;

namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Providers.Adfs.Helpers
{
    internal class RequestBodyWriter : BodyWriter
    {
        private readonly WSTrustRequestSerializer _serializer;
        private readonly RequestSecurityToken _rst;

        public RequestBodyWriter(WSTrustRequestSerializer serializer, RequestSecurityToken rst)
            : base(false)
        {
            // Only the serializer is checked. A null request is stored as is and reaches the
            // serializer at write time.
            if (serializer == null)
                throw new ArgumentNullException("serializer");

            _serializer = serializer;
            _rst = rst;
        }


        protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
        {
            _serializer.WriteXml(_rst, writer, new WSTrustSerializationContext());
        }
    }
}
