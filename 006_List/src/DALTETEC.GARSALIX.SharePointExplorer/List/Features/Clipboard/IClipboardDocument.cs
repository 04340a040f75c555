/*
 * Describes one clipboard document: its SharePoint item, the web service contract for reaching it,
 * and a way to build its file descriptor.
 */
using System.Collections.Generic;
using DALTETEC.GARSALIX.Infrastructure.DragDrop;
using DALTETEC.GARSALIX.SharePoint;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Clipboard
{
    public interface IClipboardDocument
    {
        ISPItem SPItem { get; }
        IWebServiceContract WebServiceContract { get; }

        FileDescriptor GetFileDescriptor();
    }
}
