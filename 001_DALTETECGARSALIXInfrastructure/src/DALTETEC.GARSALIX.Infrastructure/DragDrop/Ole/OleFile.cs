using System;

namespace DALTETEC.GARSALIX.Infrastructure.DragDrop.Ole
{
    /// <summary>
    /// A file dropped as OLE virtual file content (FileGroupDescriptor/FileContents), e.g. an attachment dragged from Outlook.
    /// </summary>
    [Serializable]
    public class OleFile
    {
        /// <summary>Gets or sets the file name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the file content.</summary>
        public byte[] Content { get; set; }

        /// <summary>Gets or sets data the drop source passed along with the file.</summary>
        public object ExtraData { get; set; }
    }
}
