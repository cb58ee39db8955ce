/*
 * Settings for the language filter: a filter-state byte, a list of language IDs and a list of
 * supported languages, stored in two forms. The binary form writes the three fields in order and
 * reads back versions 1, 2 and 3. JsonSerialize and JsonDeserialize use the attribute names State,
 * LanguageIDs and SupportedLanguages. Validate only checks that both arrays are present.
 */
using System;
using PellaLor.Common.Data;
using System.Runtime.Serialization;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using Newtonsoft.Json;

namespace PellaLor.Common.Policy.Filter.Language
{
    [ComVisible(false)]
    [Serializable]
    public class LanguageFilterSettings : PellaLor.Common.Data.Settings, IMailFilterSettings
    {
        /// <summary>
        /// These start as AllAllow with empty arrays; reading an unrecognized version leaves them
        /// unchanged.
        /// </summary>
        private byte _filterState = (byte)MailFilterState.AllAllow;
        private UInt32[] _languageIDs = new UInt32[] { };
        private Int32[] _supportedLanguages = new Int32[] { };

        public LanguageFilterSettings()
        {
        }

        protected LanguageFilterSettings(SerializationInfo info, StreamingContext context)
            :
            base(info, context)
        {
        }

        public override void DeserializeObjectDataCallback(Common.IO.Serialization.SerializationReaderProxy reader, uint version)
        {
            // Versions 3 and 1 share one layout; version 2 adds a trailing Int32 that is read only
            // to move past it and is then discarded.
            if (3 == version)
            {
                _filterState = reader.ReadByte();
                _languageIDs = reader.ReadUInt32Array(new UInt32[] { });
                _supportedLanguages = reader.ReadInt32Array(new Int32[] { });
            }
            else if (2 == version)
            {
                _filterState = reader.ReadByte();
                _languageIDs = reader.ReadUInt32Array(new UInt32[] { });
                _supportedLanguages = reader.ReadInt32Array(new Int32[] { });
                reader.ReadInt32(5000);
            }
            else if (1 == version)
            {
                _filterState = reader.ReadByte();
                _languageIDs = reader.ReadUInt32Array(new UInt32[] { });
                _supportedLanguages = reader.ReadInt32Array(new Int32[] { });
            }
        }

        /// <summary>
        /// Always writes the version 3 layout, matching Version; a layout change needs a new
        /// version number and its own read branch.
        /// </summary>
        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            writer.Write(_filterState);
            writer.Write(_languageIDs);
            writer.Write(_supportedLanguages);
        }

        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(writer.CreateAttributeSerializer<byte>("State", _filterState, true),
                writer.CreateAttributeSerializer<UInt32[]>("LanguageIDs", _languageIDs, true),
                writer.CreateAttributeSerializer<Int32[]>("SupportedLanguages", _supportedLanguages, true));
        }

        /// <summary>
        /// Missing attributes fall back to AllAllow and empty arrays. Values are assigned directly,
        /// so LanguageIDs read here are not sorted.
        /// </summary>
        public void JsonDeserialize(JsonReader reader)
        {
            reader.Deserialize(reader.CreateAttributeDeserializer<byte>("State",
                delegate(byte v)
                {
                    _filterState = v;
                },
                (byte)MailFilterState.AllAllow, true),
                reader.CreateAttributeDeserializer<UInt32>("LanguageIDs",
                delegate(UInt32[] v)
                {
                    _languageIDs = v;
                },
                new UInt32[] { }, true),
                reader.CreateAttributeDeserializer<Int32>("SupportedLanguages",
                delegate(Int32[] v)
                {
                    _supportedLanguages = v;
                },
                new Int32[] { }, true));
        }

        public byte FilterState
        {
            get
            {
                return _filterState;
            }
            set
            {
                _filterState = value;
            }
        }

        public UInt32[] LanguageIDs
        {
            get
            {
                return _languageIDs;
            }
            // Sorts the passed array in place and keeps a reference to it, so the caller's array
            // is reordered too; for example, {1033, 1031} becomes {1031, 1033}. A null value makes
            // Array.Sort throw ArgumentNullException after the field has already been set to null.
            set
            {
                _languageIDs = value;
                Array.Sort<UInt32>(_languageIDs);
            }
        }

        public Int32[] SupportedLanguages
        {
            get
            {
                return _supportedLanguages;
            }
            set
            {
                _supportedLanguages = value;
            }
        }

        public override uint Version
        {
            get
            {
                return 3;
            }
        }

        /// <summary>
        /// True when both arrays are non-null; their contents and the filter state are not checked.
        /// </summary>
        public bool Validate()
        {
            return _languageIDs != null && _supportedLanguages != null;
        }
    }
}
