/*
 * A collection of clipboard documents with a single web service contract for the whole set, able
 * to produce file descriptors or a ClipboardDocumentList model for them.
 */
using System.Collections.Generic;
using DALTETEC.GARSALIX.Infrastructure.DragDrop;
using DALTETEC.GARSALIX.SharePoint;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Clipboard.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Clipboard
{
    public interface IClipboardDocumentCollection : ICollection<IClipboardDocument>
    {
        List<FileDescriptor> GetFileDescriptors();
        ClipboardDocumentList GetClipboardDocumentList();

        IWebServiceContract WebServiceContract { get; }
    }
}
