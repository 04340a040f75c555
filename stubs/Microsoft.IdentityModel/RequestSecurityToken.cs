// Stand-in for Microsoft.IdentityModel.Protocols.WSTrust (WIF 3.5): RequestSecurityToken and the WS-Trust
// February 2005 request serializer, writing the <t:RequestSecurityToken> body an STS (ADFS) expects.
using System;
using System.ServiceModel;
using System.Xml;

namespace Microsoft.IdentityModel.Protocols.WSTrust
{
    /// <summary>A WS-Trust request for a security token.</summary>
    public class RequestSecurityToken
    {
        public string RequestType { get; set; }

        public EndpointAddress AppliesTo { get; set; }

        public string KeyType { get; set; }
    }

    /// <summary>Settings of a serialization; none are needed by the February 2005 request serializer here.</summary>
    public class WSTrustSerializationContext
    {
    }

    /// <summary>Writes a <see cref="RequestSecurityToken"/> as XML.</summary>
    public abstract class WSTrustRequestSerializer
    {
        public abstract void WriteXml(RequestSecurityToken request, XmlWriter writer, WSTrustSerializationContext context);
    }

    /// <summary>Writes requests in the WS-Trust February 2005 namespace.</summary>
    public class WSTrustFeb2005RequestSerializer : WSTrustRequestSerializer
    {
        private const string TrustNamespace = "http://schemas.xmlsoap.org/ws/2005/02/trust";
        private const string PolicyNamespace = "http://schemas.xmlsoap.org/ws/2004/09/policy";
        private const string AddressingNamespace = "http://www.w3.org/2005/08/addressing";

        public override void WriteXml(RequestSecurityToken request, XmlWriter writer, WSTrustSerializationContext context)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteStartElement("t", "RequestSecurityToken", TrustNamespace);

            if (request.AppliesTo != null)
            {
                writer.WriteStartElement("wsp", "AppliesTo", PolicyNamespace);
                writer.WriteStartElement("wsa", "EndpointReference", AddressingNamespace);
                writer.WriteElementString("wsa", "Address", AddressingNamespace, request.AppliesTo.Uri.OriginalString);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            if (!string.IsNullOrEmpty(request.KeyType))
            {
                writer.WriteElementString("t", "KeyType", TrustNamespace, request.KeyType);
            }

            if (!string.IsNullOrEmpty(request.RequestType))
            {
                writer.WriteElementString("t", "RequestType", TrustNamespace, request.RequestType);
            }

            writer.WriteEndElement();
        }
    }
}
