/*
 * Holds the name, URL and web service contract of a document to open; all three are set once
 * through the constructor and are read-only afterward through the IOpenDocumentItem interface.
 */
using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePoint;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Open.Models
{
    public class OpenDocumentItem : IOpenDocumentItem
    {
        #region Constructors
        public OpenDocumentItem(string name, string url, IWebServiceContract webServiceContract)
        {
            // No argument is checked, so null values are stored as given.
            this.Name = name;
            this.Url = url;
            this.WebServiceContract = webServiceContract;
        }
        #endregion

        #region IOpenDocumentItem Members
        public string Name
        {
            get;
            private set;
        }

        public string Url
        {
            get;
            private set;
        }

        public IWebServiceContract WebServiceContract
        {
            get;
            private set;
        }
        #endregion
    }
}
