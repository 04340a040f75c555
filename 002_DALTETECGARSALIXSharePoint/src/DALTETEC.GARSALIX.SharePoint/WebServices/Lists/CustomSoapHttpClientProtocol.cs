/*
 * Adjusts how SOAP responses are read for the SharePoint Lists web service proxy, while requests
 * are written as the base class writes them.
 */
using System.Runtime.CompilerServices;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;

namespace DALTETEC.GARSALIX.SharePoint.WebServices.Lists
{
    /// <remarks/>
    [System.Web.Services.WebServiceBindingAttribute(Name = "ListsSoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class CustomSoapHttpClientProtocol : global::System.Web.Services.Protocols.SoapHttpClientProtocol
    {

        protected override XmlReader GetReaderForMessage(SoapClientMessage message, int bufferSize)
        {
            XmlReader responseReader = base.GetReaderForMessage(message, bufferSize);
            XmlTextReader textReader = responseReader as XmlTextReader;
            // Turning off normalization on an XmlTextReader also turns off its character range
            // checks, so responses containing characters outside the XML range can still be read;
            // other reader types pass through unchanged.
            if (textReader != null) textReader.Normalization = false;
            return responseReader;
        }

        protected override XmlWriter GetWriterForMessage(SoapClientMessage message, int bufferSize)
        {
            // No change to request writing.
            return base.GetWriterForMessage(message, bufferSize);
        }
    }
}
