/*
 * Gives access to the SharePoint field an implementer refers to.
 */
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List
{
    public interface IFieldContext
    {
        ISPField SPField { get; }
    }
}
