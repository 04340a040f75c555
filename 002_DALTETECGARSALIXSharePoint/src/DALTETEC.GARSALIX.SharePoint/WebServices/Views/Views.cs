/*
 * Typed SOAP client for the SharePoint Views service. The constructor sets a default endpoint from
 * application settings. Each method packs its string arguments into an object array in parameter
 * order, calls Invoke with the operation name named in its attribute, and returns element 0 cast
 * to XmlNode, so the caller parses the raw view XML itself.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.WebServices.Views
{
    /// <summary>
    /// Proxy of the SharePoint Views web service (/_vti_bin/Views.asmx), with the operations the part calls.
    /// The <see cref="IWebServiceLocator"/> points <see cref="SoapHttpClientProtocol.Url"/> at the service of the web.
    /// </summary>
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "ViewsSoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class Views : SoapHttpClientProtocol
    {
        /// <remarks/>
        public Views()
        {
            // This is only the default endpoint. A caller can overwrite Url before calling a
            // method to reach another web's service.
            this.Url = global::DALTETEC.GARSALIX.SharePoint.Properties.Settings.Default.DALTETEC_SharxX_GARSALIX_Services_WSS_Views_Views;
        }

        /// <remarks/>
        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/GetViewCollection", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetViewCollection(string listName)
        {
            // The single list name is the one element Invoke sends. The returned node describes
            // the list's views.
            object[] results = this.Invoke("GetViewCollection", new object[] { listName });
            return ((XmlNode)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/GetView", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetView(string listName, string viewName)
        {
            // Invoke maps array elements to parameters by position, so the list name must come
            // before the view name. A null result cast to XmlNode reaches the caller as null.
            object[] results = this.Invoke("GetView", new object[] { listName, viewName });
            return ((XmlNode)(results[0]));
        }
    }
}
