/*
 * Opens a document either from an item description or from a bare URL.
 */
using System;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Open
{
    public interface IOpenDocumentService
    {
        void OpenDocument(IOpenDocumentItem item);
        void OpenDocument(String url);
    }
}
