/*
 * Emails SharePoint items as documents or as hyperlinks; a second hyperlink overload takes plain
 * URL strings instead of a list and items.
 */
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Email
{
    public interface IEmailService
    {
        void EmailDocuments(ISPList spList, ISPItemCollection spItems);
        void EmailHyperlinks(ISPList spList, ISPItemCollection spItems);
        void EmailHyperlinks(System.Collections.Generic.ICollection<string> urls);
    }
}
