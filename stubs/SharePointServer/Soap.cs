// Stand-in for the SharePoint server: reading SOAP 1.1 requests and writing their answers.
using System;
using System.Linq;
using System.Security;
using System.Xml.Linq;

namespace SharePointStandIn
{
    /// <summary>SOAP request parameters and answer envelopes (namespace http://schemas.microsoft.com/sharepoint/soap/).</summary>
    internal static class Soap
    {
        public static readonly XNamespace Ns = "http://schemas.microsoft.com/sharepoint/soap/";

        /// <summary>The operation element inside the body.</summary>
        public static XElement Operation(string soap)
        {
            XElement body = XDocument.Parse(soap).Root.Elements().First(e => e.Name.LocalName == "Body");
            return body.Elements().First();
        }

        /// <summary>A parameter element of the operation (null when absent).</summary>
        public static XElement ParameterElement(XElement operation, string name)
        {
            return operation.Elements().FirstOrDefault(e => e.Name.LocalName == name);
        }

        /// <summary>The text of a parameter (null when absent).</summary>
        public static string Parameter(string soap, string name)
        {
            XElement element = ParameterElement(Operation(soap), name);
            return element == null ? null : element.Value;
        }

        /// <summary>The answer of an operation: {Op}Response/{Op}Result holding the given XML or text.</summary>
        public static Reply Envelope(string operation, string resultContent)
        {
            string xml =
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body>" +
                "<" + operation + "Response xmlns=\"" + Ns.NamespaceName + "\">" +
                (resultContent == null ? string.Empty : "<" + operation + "Result>" + resultContent + "</" + operation + "Result>") +
                "</" + operation + "Response></soap:Body></soap:Envelope>";
            return new Reply(200, "text/xml; charset=utf-8", xml);
        }

        /// <summary>The answer of an operation holding an XML element (written in the SharePoint namespace).</summary>
        public static Reply Envelope(string operation, XElement result)
        {
            foreach (XElement element in result.DescendantsAndSelf())
            {
                if (element.Name.Namespace == XNamespace.None)
                {
                    element.Name = Ns + element.Name.LocalName;
                }
            }

            return Envelope(operation, result.ToString(SaveOptions.DisableFormatting));
        }

        /// <summary>A SOAP fault (SoapException on the client) with SharePoint's errorstring and errorcode.</summary>
        public static Reply Fault(string message, string errorCode)
        {
            string xml =
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><soap:Fault>" +
                "<faultcode>soap:Server</faultcode><faultstring>Exception of type 'Microsoft.SharePoint.SoapServer.SoapServerException' was thrown.</faultstring>" +
                "<detail><errorstring xmlns=\"" + Ns.NamespaceName + "\">" + SecurityElement.Escape(message) + "</errorstring>" +
                "<errorcode xmlns=\"" + Ns.NamespaceName + "\">" + errorCode + "</errorcode></detail>" +
                "</soap:Fault></soap:Body></soap:Envelope>";
            return new Reply(500, "text/xml; charset=utf-8", xml);
        }

        public static string Escape(string value)
        {
            return SecurityElement.Escape(value ?? string.Empty);
        }
    }
}
