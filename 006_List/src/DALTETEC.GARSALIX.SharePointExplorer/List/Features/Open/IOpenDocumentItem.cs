/*
 * The name, URL and service contract needed to open one document.
 */
using DALTETEC.GARSALIX.SharePoint;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Open
{
    public interface IOpenDocumentItem
    {
        string Name { get; }
        string Url { get; }
        IWebServiceContract WebServiceContract { get; }
    }
}
