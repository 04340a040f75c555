using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace DALTETEC.GARSALIX.SharePoint.WebServices.Search
{
    /// <summary>
    /// Proxy of the SharePoint search web service (/_vti_bin/Search.asmx), with the operation the part calls.
    /// The <see cref="IWebServiceLocator"/> points <see cref="SoapHttpClientProtocol.Url"/> at the service of the web.
    /// </summary>
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "QueryServiceSoap", Namespace = "urn:Microsoft.Search")]
    public class QueryService : SoapHttpClientProtocol
    {
        /// <remarks/>
        public QueryService()
        {
            this.Url = global::DALTETEC.GARSALIX.SharePoint.Properties.Settings.Default.DALTETEC_GARSALIX_SharePoint_WebServices_Search_QueryService;
        }

        /// <summary>Runs a query packet (Microsoft.Search.Query XML) and returns the response packet.</summary>
        [SoapDocumentMethod("urn:Microsoft.Search/Query", RequestNamespace = "urn:Microsoft.Search", ResponseNamespace = "urn:Microsoft.Search", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string Query(string queryXml)
        {
            object[] results = this.Invoke("Query", new object[] { queryXml });
            return ((string)(results[0]));
        }
    }
}
