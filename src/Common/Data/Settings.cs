/*
 * Base for settings objects that plug into the fast serializer; every stream starts with a version
 * number followed by the subclass's data. A subclass either overrides both callbacks and Version,
 * or implements IAutomateSerialization. In the second case the defaults find its instance fields
 * by reflection and store them as a name-to-value dictionary.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Data
{
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class Settings : FastSerializableObject, IFastSerializableObject, ISettings, ISerializable
    {
        protected Settings()
        {
        }

        protected Settings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Version is written first so DeserializeObjectData can read it back and pass it to the
        /// callback.
        /// </summary>
        public override void SerializeObjectData(SerializationWriter writer)
        {
            writer.Write(Version);
            SerializeObjectDataCallback(writer);
        }

        /// <summary>
        /// The default path gathers the instance fields of the runtime type by name and writes them
        /// as a single dictionary. Types without IAutomateSerialization throw instead.
        /// </summary>
        public virtual void SerializeObjectDataCallback(SerializationWriter writer)
        {
            if (this is IAutomateSerialization)
            {
                Dictionary<string, object> serializationData = 
                    new Dictionary<string, object>();
                FieldInfo[] fieldInfos = 
                    GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                for (int i = 0, iEnd = fieldInfos.Length; i != iEnd; i++)
                {
                    serializationData.Add(fieldInfos[i].Name, fieldInfos[i].GetValue(this));
                }
                writer.Write(serializationData);
            }
            else
            {
                throw new NotImplementedException("Class does not inherit from IAutomateSerialization - override SerializeObjectDataCallback(), DeserializeObjectDataCallback() and Version");
            }
        }

        public override void DeserializeObjectData(SerializationReader reader)
        {
            // Reads the version written by SerializeObjectData, then hands the callback a proxy
            // over the reader.
            DeserializeObjectDataCallback(new SerializationReaderProxy(reader), reader.ReadUInt32());
        }

        public virtual void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            if (this is IAutomateSerialization)
            {
                Dictionary<string, FieldInfo> fieldInfos = new Dictionary<string, FieldInfo>();
                FieldInfo[] fieldInfoArray = GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                for (int i = 0, iEnd = fieldInfoArray.Length; i != iEnd; i++)
                {
                    fieldInfos.Add(fieldInfoArray[i].Name, fieldInfoArray[i]);
                }
                
                Dictionary<string, object> serializationData = 
                    reader.ReadDictionary(new Dictionary<string, object>());
                foreach (string fieldName in serializationData.Keys)
                {
                    FieldInfo targetField;
                    if (fieldInfos.TryGetValue(fieldName, out targetField))
                    {
                        // SetValue throws ArgumentException if a stored value's type no longer
                        // fits the field.
                        targetField.SetValue(this, serializationData[fieldName]);
                    }
                }
            }
            else
            {
                throw new NotImplementedException("Class does not inherit from IAutomateSerialization - override SerializeObjectDataCallback(), DeserializeObjectDataCallback() and Version");
            }
        }

        /// <summary>
        /// Defaults to 0; subclasses with a hand-written layout override it so readers can tell
        /// formats apart.
        /// </summary>
        public virtual uint Version
		{
			get { return 0; }
		}
    }
}
