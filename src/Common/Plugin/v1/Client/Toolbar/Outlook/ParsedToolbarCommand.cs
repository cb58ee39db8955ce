/*
 * Serializable command exchanged between server and toolbar. For each filter GUID it carries a
 * dictionary of setting names to values, together with direction, client type and command kind
 * bytes. SerializeObjectDataCallback writes these in a fixed order, and
 * DeserializeObjectDataCallback reads them back in that same order for version 1, the only Version
 * this class reports. Callers fill and read the per-filter dictionaries through SetFilterSettings
 * and GetFilterSettings and enumerate them through FilterGuids.
 */
using System;
using System.Xml.Schema;
using System.Resources;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PellaLor.Common.IO;
using PellaLor.Common.Data;
using System.Runtime.Serialization;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook
{
    [ComVisible(false)]
    [Serializable]
    public sealed class ParsedToolbarCommand : Settings
    {
        private ToolbarCommandDirectionEnum _direction = ToolbarCommandDirectionEnum.ServerToToolbar;
        private ToolbarCommandTypeEnum _toolbarCommandType = ToolbarCommandTypeEnum.FilterSettings;
        private ToolbarClientTypeEnum _clientType = ToolbarClientTypeEnum.Outlook;
        /// <summary>
        /// Keyed by filter GUID; each value is that filter's settings dictionary, held by
        /// reference.
        /// </summary>
        private Dictionary<Guid, Dictionary<string, string>> _parsedData = new Dictionary<Guid, Dictionary<string, string>>();

        public ParsedToolbarCommand()
        {
        }

        private ParsedToolbarCommand(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Any version other than 1 leaves every field at its current value.
        /// </summary>
        public override void DeserializeObjectDataCallback(Common.IO.Serialization.SerializationReaderProxy reader, uint version)
        {
            if (1 == version)
            {
                _direction = (ToolbarCommandDirectionEnum)reader.ReadByte((byte)ToolbarCommandDirectionEnum.ServerToToolbar);
                _clientType = (ToolbarClientTypeEnum)reader.ReadByte((byte)ToolbarClientTypeEnum.Outlook);
                _toolbarCommandType = (ToolbarCommandTypeEnum)reader.ReadByte((byte)ToolbarCommandTypeEnum.FilterSettings);
                int count = reader.ReadInt32(0);
                // A negative count makes the Dictionary constructor throw
                // ArgumentOutOfRangeException.
                _parsedData = new Dictionary<Guid, Dictionary<string, string>>(count);
                for (int i = 0; i != count; i++)
                {
                    Guid key = reader.ReadGuid(Guid.Empty);
                    // An empty GUID adds no entry.
                    if (key != Guid.Empty)
                    {
                        int valueCount = reader.ReadInt32(0);
                        // Dictionaries read back here use the default case-sensitive comparer,
                        // unlike the empty one GetFilterSettings creates.
                        Dictionary<string, string> value = new Dictionary<string, string>(valueCount);
                        for (int x = 0; x != valueCount; x++)
                        {
                            string attributeName = reader.ReadString(string.Empty);
                            string attributeValue = reader.ReadString(string.Empty);
                            // Pairs with an empty name are dropped; a repeated name or a repeated
                            // GUID makes Add throw ArgumentException.
                            if (!string.IsNullOrEmpty(attributeName))
                            {
                                value.Add(attributeName, attributeValue);
                            }
                        }
                        _parsedData.Add(key, value);
                    }
                }
            }
        }

        /// <summary>
        /// The field order here must match the read order: direction, client type, command type,
        /// then the entries. Changing it requires a new Version and a matching read branch.
        /// </summary>
        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            writer.Write((byte)_direction);
            writer.Write((byte)_clientType);
            writer.Write((byte)_toolbarCommandType);
            writer.Write(_parsedData.Count);
            foreach (KeyValuePair<Guid, Dictionary<string, string>> item in _parsedData)
            {
                writer.Write(item.Key);
                writer.Write(item.Value.Count);
                foreach (KeyValuePair<string, string> attributeItem in item.Value)
                {
                    writer.Write(attributeItem.Key);
                    writer.Write(attributeItem.Value);
                }
            }
        }

        public override uint Version
        {
            get
            {
                return 1u;
            }
        }

        public ToolbarCommandDirectionEnum Direction
        {
            get
            {
                return _direction;
            }
            set
            {
                _direction = value;
            }
        }

        /// <summary>
        /// Write-only: the client type can be set and is serialized, but it has no getter.
        /// </summary>
        public ToolbarClientTypeEnum ClientType
        {
            set
            {
                _clientType = value;
            }
        }

        public ToolbarCommandTypeEnum ToolbarCommandType
        {
            get
            {
                return _toolbarCommandType;
            }
            set
            {
                _toolbarCommandType = value;
            }
        }

        /// <summary>
        /// Returns the stored dictionary itself, so edits change this command. For an unknown GUID
        /// a new empty case-insensitive dictionary is returned without being stored, so edits to it
        /// are lost unless it is passed to SetFilterSettings.
        /// </summary>
        public Dictionary<string, string> GetFilterSettings(Guid filterGuid)
        {
            Dictionary<string, string> retVal;
            if (!_parsedData.TryGetValue(filterGuid, out retVal))
            {
                retVal = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            }
            return retVal;
        }

        /// <summary>
        /// Adds or replaces the dictionary for the GUID; the caller's dictionary is kept, not
        /// copied.
        /// </summary>
        public void SetFilterSettings(Guid filterGuid, Dictionary<string, string> filterSettings)
        {
            if (!_parsedData.ContainsKey(filterGuid))
            {
                _parsedData.Add(filterGuid, filterSettings);
            }
            else
            {
                _parsedData[filterGuid] = filterSettings;
            }
        }

        /// <summary>
        /// A snapshot of the keys in dictionary enumeration order; later changes do not affect the
        /// returned array.
        /// </summary>
        public Guid[] FilterGuids
        {
            get
            {
                int resultSize = _parsedData.Count;
                Guid[] retVal = new Guid[resultSize];
                int index = 0;
                foreach (Guid item in _parsedData.Keys)
                {
                    retVal[index] = item;
                    index++;
                }
                return retVal;
            }
        }

        public int Count
        {
            get
            {
                return _parsedData.Count;
            }
        }
    }
}
