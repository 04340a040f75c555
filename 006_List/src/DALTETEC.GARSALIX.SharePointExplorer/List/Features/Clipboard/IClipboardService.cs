/*
 * Puts SharePoint items on the clipboard as documents or as hyperlinks, or starts a drag of them;
 * one hyperlink overload takes bare URL strings instead of a list.
 */
using System;
using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Clipboard
{
    public interface IClipboardService
    {
        void CopyDocuments(ISPList spList, ISPItemCollection spItems);
        void CopyHyperlinks(ISPList spList, ISPItemCollection spItems);
        void CopyHyperlinks(System.Collections.Generic.ICollection<String> urls);

        void DragDocuments(ISPList spList, ISPItemCollection spItems);
    }
}
