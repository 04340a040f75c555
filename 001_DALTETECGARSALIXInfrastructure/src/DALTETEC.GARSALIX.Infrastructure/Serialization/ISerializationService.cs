namespace DALTETEC.GARSALIX.Infrastructure.Serialization
{
    /// <summary>
    /// Serializes objects to and from XML files.
    /// </summary>
    public interface ISerializationService
    {
        T DeserializeFromFile<T>(string filePath);

        void SerializeToFile<T>(T value, string filePath);
    }
}
