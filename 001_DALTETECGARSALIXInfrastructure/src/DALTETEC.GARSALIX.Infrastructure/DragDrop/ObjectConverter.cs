using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace DALTETEC.GARSALIX.Infrastructure.DragDrop
{
    /// <summary>
    /// Turns serializable objects into the bytes carried by a custom drag and drop or clipboard format, and back.
    /// </summary>
    public static class ObjectConverter
    {
        /// <summary>
        /// Serializes an object (its type must be [Serializable]) into a byte array.
        /// </summary>
        /// <param name="value">The object.</param>
        /// <returns>The serialized bytes, or null for a null object.</returns>
        public static byte[] ObjectToByteArray(object value)
        {
            if (value == null)
            {
                return null;
            }

            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, value);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Deserializes the bytes made by <see cref="ObjectToByteArray" /> back into the object.
        /// </summary>
        /// <param name="bytes">The serialized bytes.</param>
        /// <returns>The object, or null for null or empty bytes.</returns>
        public static object ByteArrayToObject(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }

            using (var stream = new MemoryStream(bytes))
            {
                return new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
