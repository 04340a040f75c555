using System;
using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePoint.WebServices;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Clipboard.Models
{
    /// <summary>
    /// Marked serializable, so both the item list and the stored contract must be serializable for
    /// an instance to be serialized.
    /// </summary>
    [Serializable]
    public sealed class ClipboardDocumentList
    {
        public ClipboardDocumentList(System.Collections.Generic.List<string> items, DALTETEC.GARSALIX.SharePoint.IWebServiceContract webServiceContract)
        {
            this.Items = items;
            // The concrete WebServiceContract type is stored, so any other IWebServiceContract
            // implementation throws InvalidCastException here; null passes through the cast.
            this.WebServiceContract = (DALTETEC.GARSALIX.SharePoint.WebServices.WebServiceContract)webServiceContract;
        }

        /// <summary>
        /// Gets or sets the items.
        /// </summary>
        /// <value>The items.</value>
        public System.Collections.Generic.List<string> Items { get; set; }

        /// <summary>
        /// Gets or sets the web service contract.
        /// </summary>
        /// <value>The web service contract.</value>
        public WebServiceContract WebServiceContract { get; set; }
    }
}
