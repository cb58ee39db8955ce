using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Serialization
{
    /// <summary>
    /// Writes one object, type-tagged, so that ObjectDeserializer.DeserializeObject returns it
    /// from the writer's bytes once EndSerialization has run.
    /// </summary>
    [ComVisible(false)]
    public static class ObjectSerializer
    {
        public static void SerializeObject(object value, SerializationWriter writer)
        {
            writer.WriteObject(value);
        }
    }
}
