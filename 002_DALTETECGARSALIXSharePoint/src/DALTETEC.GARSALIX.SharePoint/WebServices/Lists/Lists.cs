/*
 * Typed SOAP client for the SharePoint Lists service. The constructor takes a default endpoint
 * from application settings. Each method packs its arguments into an object array in parameter
 * order, calls Invoke with the operation name, and casts element 0 of the returned array to its
 * declared result type. The attribute on each method supplies the SOAPAction and the request and
 * response namespaces that Invoke uses to build a wrapped, literal envelope. XML-returning methods
 * hand back the raw response node for the caller to parse, and the check-in and check-out calls
 * return the service's boolean answer.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;

namespace DALTETEC.GARSALIX.SharePoint.WebServices.Lists
{
    /// <summary>
    /// Proxy of the SharePoint Lists web service (/_vti_bin/Lists.asmx), with the operations the part calls.
    /// The <see cref="IWebServiceLocator"/> points <see cref="SoapHttpClientProtocol.Url"/> at the service of the web.
    /// </summary>
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "ListsSoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class Lists : CustomSoapHttpClientProtocol
    {
        /// <remarks/>
        public Lists()
        {
            // This is only the default endpoint. Url is a settable property, so a caller can point
            // the proxy at another web's service before calling any method.
            this.Url = global::DALTETEC.GARSALIX.SharePoint.Properties.Settings.Default.DALTETEC_SharxX_GARSALIX_Services_WSS_Lists_Lists;
        }

        /// <remarks/>
        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/GetList", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetList(string listName)
        {
            // Invoke maps array elements to the method's parameters by position, so the array
            // order must match the parameter list. Reordering it would send values under the wrong
            // element names.
            object[] results = this.Invoke("GetList", new object[] { listName });
            // Element 0 holds the deserialized return value. A cast of null to XmlNode yields
            // null, so an empty result reaches the caller as null rather than as an exception.
            return ((XmlNode)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/GetListAndView", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetListAndView(string listName, string viewName)
        {
            // Both names travel as strings, in the same order as the parameters.
            object[] results = this.Invoke("GetListAndView", new object[] { listName, viewName });
            return ((XmlNode)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/GetListItems", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetListItems(string listName, string viewName, XmlNode query, XmlNode viewFields, string rowLimit, XmlNode queryOptions, string webID)
        {
            // The three XmlNode arguments are sent as XML fragments exactly as the caller built
            // them, while rowLimit and webID travel as plain strings. The seven elements must stay
            // in this order.
            object[] results = this.Invoke("GetListItems", new object[] { listName, viewName, query, viewFields, rowLimit, queryOptions, webID });
            return ((XmlNode)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/UpdateListItems", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode UpdateListItems(string listName, XmlNode updates)
        {
            // The batch of changes travels inside the updates node. The returned node is the
            // service's result XML for that batch, which the caller has to read to learn how each
            // change went.
            object[] results = this.Invoke("UpdateListItems", new object[] { listName, updates });
            return ((XmlNode)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/CheckOutFile", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool CheckOutFile(string pageUrl, string checkoutToLocal, string lastmodified)
        {
            // The result is unboxed to bool, so a null element 0 would throw
            // NullReferenceException instead of returning false.
            object[] results = this.Invoke("CheckOutFile", new object[] { pageUrl, checkoutToLocal, lastmodified });
            return ((bool)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/CheckInFile", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool CheckInFile(string pageUrl, string comment, string CheckinType)
        {
            // All three arguments, including the check-in type, are passed as strings exactly as
            // given. The unboxing rule for the result is the same as for CheckOutFile.
            object[] results = this.Invoke("CheckInFile", new object[] { pageUrl, comment, CheckinType });
            return ((bool)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/UndoCheckOut", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool UndoCheckOut(string pageUrl)
        {
            // The only argument is the page URL. The boolean result is unboxed the same way as in
            // CheckOutFile.
            object[] results = this.Invoke("UndoCheckOut", new object[] { pageUrl });
            return ((bool)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/GetAttachmentCollection", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetAttachmentCollection(string listName, string listItemID)
        {
            // The list item id travels as a string. The returned node lists the item's attachments
            // as the service reports them.
            object[] results = this.Invoke("GetAttachmentCollection", new object[] { listName, listItemID });
            return ((XmlNode)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/AddAttachment", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string AddAttachment(string listName, string listItemID, string fileName, [XmlElement(DataType = "base64Binary")] byte[] attachment)
        {
            // The XmlElement attribute on the attachment parameter makes the byte array travel
            // base64-encoded. The string result is the service's answer for the new attachment.
            object[] results = this.Invoke("AddAttachment", new object[] { listName, listItemID, fileName, attachment });
            return ((string)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/DeleteAttachment", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void DeleteAttachment(string listName, string listItemID, string url)
        {
            // No result element is read, so any failure can only reach the caller as an exception
            // thrown by Invoke.
            this.Invoke("DeleteAttachment", new object[] { listName, listItemID, url });
        }

        /// <remarks/>
        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/GetListContentTypes", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetListContentTypes(string listName, string contentTypeId)
        {
            // The content type id is passed as a string alongside the list name. The returned node
            // is the service's XML for the list's content types.
            object[] results = this.Invoke("GetListContentTypes", new object[] { listName, contentTypeId });
            return ((XmlNode)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/GetListContentType", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetListContentType(string listName, string contentTypeId)
        {
            // The signature matches GetListContentTypes, but this call invokes the singular
            // operation, so the returned node describes one content type.
            object[] results = this.Invoke("GetListContentType", new object[] { listName, contentTypeId });
            return ((XmlNode)(results[0]));
        }
    }
}
