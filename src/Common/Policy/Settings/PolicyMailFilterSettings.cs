/*
 * Stores a mail filter's Guid and its required license type, and writes them to and reads them
 * from both a binary stream and JSON. The binary form writes the Guid and then the license type as
 * a 32-bit integer, and reads them back in that order under version 1. In JSON they appear as the
 * "FilterGuid" and "LicenseType" attributes.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using Newtonsoft.Json;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Policy.Settings
{
    [Serializable]
    [ComVisible(false)]
    public sealed class PolicyMailFilterSettings
        : Data.Settings
        , ICloneable<PolicyMailFilterSettings>
        , IJSONReadableObject
        , IJSONReadableObjectWithSurrogate
        , IJSONSerializableObject
        , IJSONWritableObject
        , IJSONWritableObjectWithSurrogate
    {
        private Guid _mailFilterGuid = Guid.Empty;
        private MailFilterLicenseTypeRequiredEnum _licenseKeyTypeRequired = MailFilterLicenseTypeRequiredEnum.None;

        public PolicyMailFilterSettings()
            : base()
        {
        }

        private PolicyMailFilterSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The field order here must match DeserializeObjectDataCallback: the Guid first, then the
        /// enum as an int.
        /// </summary>
        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            writer.Write(_mailFilterGuid);
            ((BinaryWriter)writer).Write((int)_licenseKeyTypeRequired);
        }

        /// <summary>
        /// Any version other than 1 leaves both fields at their initial values, Guid.Empty and
        /// None.
        /// </summary>
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            if (version == 1)
            {
                _mailFilterGuid = reader.ReadGuid(Guid.Empty);
                _licenseKeyTypeRequired = (MailFilterLicenseTypeRequiredEnum)reader.ReadInt32(1);
            }
        }

        /// <summary>
        /// LicenseType is read as a byte and cast to the enum, but it is written as an int. Values
        /// that fit in a byte read back unchanged.
        /// </summary>
        public void JsonDeserialize(JsonReader reader)
        {
            reader.Deserialize(
                reader.CreateAttributeDeserializer("FilterGuid", (Guid v) => _mailFilterGuid = v, default(Guid), true),
                reader.CreateAttributeDeserializer("LicenseType", (byte v) => _licenseKeyTypeRequired = (MailFilterLicenseTypeRequiredEnum)v, (byte)1, true));
        }

        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer("FilterGuid", _mailFilterGuid, true),
                writer.CreateAttributeSerializer("LicenseType", (int) _licenseKeyTypeRequired, true));
        }

        public override uint Version
        {
            get { return 1; }
        }
    }
}
