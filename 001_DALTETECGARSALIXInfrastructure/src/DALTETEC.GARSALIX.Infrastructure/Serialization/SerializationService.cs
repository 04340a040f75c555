/*
 * Reads and writes XML files, creating a new XmlSerializer for the type argument on each call.
 */
using System.IO;
using System.Xml.Serialization;

namespace DALTETEC.GARSALIX.Infrastructure.Serialization
{
    /// <summary>
    /// <see cref="ISerializationService"/> with the <see cref="XmlSerializer"/>.
    /// </summary>
    public class SerializationService : ISerializationService
    {
        public T DeserializeFromFile<T>(string filePath)
        {
            using (var stream = File.OpenRead(filePath))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        public void SerializeToFile<T>(T value, string filePath)
        {
            // File.Create truncates an existing file, so its old content is lost even if
            // serialization then throws.
            using (var stream = File.Create(filePath))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
            }
        }
    }
}
