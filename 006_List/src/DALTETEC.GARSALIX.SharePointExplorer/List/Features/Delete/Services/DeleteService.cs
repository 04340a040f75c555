/*
 * Deletes one list item by building a one-command CAML Batch element and passing it to the
 * injected list service's UpdateListItems call. DeleteItem checks its arguments and the
 * cancellation token, then raises any result whose text does not start with the zero error code as
 * an exception. For document libraries the batch also carries the item's absolute file URL.
 * CreateItemUrl builds that URL and CreateValidXML escapes it, because the value is placed into
 * markup as text.
 */
using System;
using System.Web;
using System.Xml;
using System.Text.RegularExpressions;
using System.Threading;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.SharePoint;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using System.ComponentModel.Composition;
using System.Linq;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Delete.Services
{
    public sealed class DeleteService : IDeleteService
    {
        #region Constructors
        [ImportingConstructor]
        public DeleteService(ISPListService spListService)
        {
            this.SPListService = spListService;
        }
        #endregion

        #region Properties

        public ISPListService SPListService { get; private set; }

        #endregion

        #region IDeleteService Members
        public void DeleteItem(ISPList spList, IDeleteItem item, CancellationToken cancellationToken)
        {
            if (spList == null)
                throw new ArgumentNullException("spList");

            if (item == null)
                throw new ArgumentNullException("item");

            // The token is checked before the request is built, so a token that is already
            // cancelled sends nothing.
            cancellationToken.ThrowIfCancellationRequested();


            XmlNode resultNode = DeleteItemInternal(spList, item.SPItem, cancellationToken);
            // The result text is expected to begin with an error code. "0x00000000" means success,
            // and any other text becomes the exception message unchanged.
            if (resultNode.InnerText.StartsWith("0x00000000") == false)
            {
                throw new Exception(resultNode.InnerText);
            }
        }
        #endregion

        #region Helper Methods Internal
        private XmlNode DeleteItemInternal(ISPList spList, ISPItem spItem, System.Threading.CancellationToken cancellationToken)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode batch = doc.CreateElement("Batch");
            // The Method element is built as a string and assigned to InnerXml below, so it must
            // be well-formed. For a plain list, Cmd='Delete' with only the ID field is enough.
            String method = "<Method ID='1' Cmd='Delete'>";
            if (spList.IsDocumentLibrary)
            {
                method += String.Format("<Field Name='ID'>{0}</Field>", spItem.Id);
                // Libraries also need FileRef as a full URL. It is escaped because a name such as
                // "a&b.docx" would otherwise break the XML.
                method += String.Format("<Field Name='FileRef'>{0}</Field></Method>", CreateItemUrl(spList.ParentWebUrl, spItem.FileRef));
            }
            else
            {
                method += String.Format("<Field Name='ID'>{0}</Field></Method>", spItem.Id);
            }
            batch.InnerXml = method;
            XmlAttribute onErrorAttr = doc.CreateAttribute("OnError");
            // With OnError="Continue", a failure is reported in the result instead of stopping the
            // batch.
            onErrorAttr.Value = "Continue";
            batch.Attributes.Append(onErrorAttr);

            XmlNode result = SPListService.UpdateListItems(spList, batch, cancellationToken);
            return result;
        }

        private String CreateItemUrl(String webUrl, String itemRelativeUrl)
        {
            Uri webUri = new Uri(webUrl);
            if (!itemRelativeUrl.StartsWith("/"))
            {
                itemRelativeUrl = "/" + itemRelativeUrl;
            }
            Uri.TryCreate(webUri, itemRelativeUrl, out webUri);
            return EnsureXmlString(webUri.ToString());
        }
        #endregion

        #region Helper Methods

        private String EnsureXmlString(String value)
        {
            if (value == null)
            {
                return String.Empty;
            }

            return CreateValidXML(value);
        }


        private String CreateValidXML(String strXML)
        {
            // The ampersand is replaced first so that the "&" inside entities added by the later
            // replacements is not escaped again. For example, "x&'y" becomes "x&amp;&apos;y".
            strXML = Regex.Replace(strXML, "&", "&amp;");
            strXML = Regex.Replace(strXML, "'", "&apos;");
            strXML = Regex.Replace(strXML, "<", "&lt;");
            strXML = Regex.Replace(strXML, ">", "&gt;");
            strXML = Regex.Replace(strXML, "\"", "&quot;");
            return strXML;
        }
        #endregion
    }
}
