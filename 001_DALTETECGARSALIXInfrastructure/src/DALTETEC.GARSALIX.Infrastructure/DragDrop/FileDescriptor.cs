using System;
using System.IO;

namespace DALTETEC.GARSALIX.Infrastructure.DragDrop
{
    /// <summary>
    /// A virtual file offered through an <see cref="AsyncDataObject"/>: its name and size are announced in the
    /// FileGroupDescriptorW format, its content is written on demand when the drop target asks for it.
    /// </summary>
    public class FileDescriptor
    {
        /// <summary>
        /// Gets or sets the file name (no folder part).
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the size of the content in bytes, when known.
        /// </summary>
        public long? Length { get; set; }

        /// <summary>
        /// Gets or sets the address the content comes from.
        /// </summary>
        public Uri Url { get; set; }

        /// <summary>
        /// Gets or sets the action that writes the file content into the given stream.
        /// </summary>
        public Action<Stream> StreamContents { get; set; }
    }
}
