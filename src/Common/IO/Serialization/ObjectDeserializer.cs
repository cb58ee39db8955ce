using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Serialization
{
    /// <summary>
    /// Reads back the one object that ObjectSerializer.SerializeObject wrote.
    /// </summary>
    [ComVisible(false)]
    public static class ObjectDeserializer
    {
        public static object DeserializeObject(byte[] data)
        {
            using (SerializationReader reader = new SerializationReader(data))
            {
                return reader.ReadObject();
            }
        }
    }
}
