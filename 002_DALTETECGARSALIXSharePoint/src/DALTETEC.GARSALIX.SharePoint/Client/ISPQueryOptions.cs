/*
 * Query options of a GetListItems request, such as UTC dates, the folder, the paging position,
 * recurrence expansion and extra view attributes; ToXml writes them as nodes owned by the given
 * document.
 */
using System.Collections.Generic;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents the query options of a GetListItems request.
    /// </summary>
    public interface ISPQueryOptions
    {
        bool DateInUtc { get; set; }

        string Folder { get; set; }

        string Paging { get; set; }

        bool IncludeMandatoryColumns { get; set; }

        int MeetingInstanceID { get; set; }

        bool ExpandRecurrence { get; set; }

        Dictionary<string, string> ViewAttributes { get; set; }

        XmlNode ToXml(XmlDocument xmlDocument);
    }
}
