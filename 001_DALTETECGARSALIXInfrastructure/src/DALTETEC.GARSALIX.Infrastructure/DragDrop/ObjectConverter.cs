using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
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
        /// <param name="knownTypes">The types that the object and its members may have; any other type is refused.</param>
        /// <returns>The object, or null for null or empty bytes.</returns>
        public static object ByteArrayToObject(byte[] bytes, params Type[] knownTypes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }

            using (var stream = new MemoryStream(bytes))
            {
                return new BinaryFormatter { Binder = new KnownTypesBinder(knownTypes) }.Deserialize(stream);
            }
        }

        /// <summary>
        /// Binds only the known types, so bytes from another source cannot build any other type.
        /// </summary>
        private sealed class KnownTypesBinder : SerializationBinder
        {
            private readonly Type[] knownTypes;

            public KnownTypesBinder(Type[] knownTypes)
            {
                this.knownTypes = knownTypes;
            }

            public override Type BindToType(string assemblyName, string typeName)
            {
                var assemblySimpleName = new AssemblyName(assemblyName).Name;
                var knownType = knownTypes.FirstOrDefault(type => type.FullName == typeName && type.Assembly.GetName().Name == assemblySimpleName);
                if (knownType == null)
                {
                    throw new SerializationException(string.Format("Type '{0}' is not expected here.", typeName));
                }

                return knownType;
            }
        }
    }
}
