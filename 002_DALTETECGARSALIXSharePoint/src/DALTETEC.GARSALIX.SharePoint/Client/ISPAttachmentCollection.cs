using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents the attachments of a list item.
    /// </summary>
    public interface ISPAttachmentCollection : ICollection<ISPAttachment>
    {
    }
}
