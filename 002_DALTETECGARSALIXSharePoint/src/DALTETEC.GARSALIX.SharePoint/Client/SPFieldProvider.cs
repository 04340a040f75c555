/*
 * Factory contract that builds a field object for a given list from the XML node that defines the
 * field.
 */
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    public interface ISPFieldProvider
    {
        ISPField CreateField(ISPList spList, XmlNode xmlField);
    }
}
