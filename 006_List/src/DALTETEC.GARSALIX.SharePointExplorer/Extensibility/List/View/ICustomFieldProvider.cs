/*
 * Contract for building an ISPField from a list and one XML field definition node.
 */
using System.Xml;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.Extensibility.List.View
{
    public interface ICustomFieldProvider
    {
        ISPField CreateField(ISPList spList, XmlNode xmlField);
    }
}
