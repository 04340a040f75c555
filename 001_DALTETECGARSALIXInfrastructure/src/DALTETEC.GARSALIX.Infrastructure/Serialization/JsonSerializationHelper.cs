using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace DALTETEC.GARSALIX.Infrastructure.Serialization
{
    /// <summary>
    /// JSON round-trip of data contracts (<see cref="DataContractJsonSerializer"/>, UTF-8).
    /// </summary>
    public static class JsonSerializationHelper
    {
        /// <summary>
        /// Serializes an object (a data contract) to a JSON string.
        /// </summary>
        public static string Serialize(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            DataContractJsonSerializer serializer = new DataContractJsonSerializer(value.GetType());
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Reads an object of type <typeparamref name="T"/> from a JSON string.
        /// </summary>
        public static T DeSerialize<T>(string json)
        {
            if (json == null)
            {
                throw new ArgumentNullException("json");
            }

            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
