/*
 * Checks the binary serialization of the shared library. A ParsedToolbarCommand is written as the
 * add-in stores it and read back with its type, direction and filter settings. A mixed object
 * array and a dictionary are written and read back in order with no bytes left over. The last test
 * checks that the reader proxy gives its default value only when no data remains, and throws when
 * only part of a value remains.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
using Xunit;

namespace PellaLor.Exchange.Toolbar.Outlook.Tests
{
    public class SerializationTests
    {
        /// <summary>
        /// The GUID only keys the filter settings in the test; it must round-trip unchanged.
        /// </summary>
        private static readonly Guid LanguageFilter = new Guid("C3F1998C-982F-40ca-8B31-3EC3289939C4");

        [Fact]
        public void ParsedToolbarCommandSurvivesTheRegistryRoundTrip()
        {
            // The bootstrapper registers the surrogate for every FastSerializableObject it finds.
            new ParsedToolbarCommand().RegisterSerializationSurrogate();
            var command = new ParsedToolbarCommand { ToolbarCommandType = ToolbarCommandTypeEnum.DisableToolbar };
            // Two key/value pairs under one filter GUID, compared as a whole dictionary after the
            // round trip.
            command.SetFilterSettings(LanguageFilter, new Dictionary<string, string> { { "LCIDS", "1031" }, { "MODE", "1" } });

            // As AddinConfiguration.SetParsedToolbarCommand and GetParsedToolbarCommand do it.
            byte[] stored;
            using (var memStream = new MemoryStream())
            {
                using (var writer = new SerializationWriter(memStream))
                {
                    ObjectSerializer.SerializeObject(command, writer);
                    // EndSerialization has to come before ToArray so that the stored bytes are
                    // complete.
                    writer.EndSerialization();
                }
                stored = memStream.ToArray();
            }
            var read = (ParsedToolbarCommand)ObjectDeserializer.DeserializeObject(stored);

            Assert.Equal(ToolbarCommandTypeEnum.DisableToolbar, read.ToolbarCommandType);
            // Direction is never set on the command, so this checks that its default value,
            // ServerToToolbar, survives the round trip.
            Assert.Equal(ToolbarCommandDirectionEnum.ServerToToolbar, read.Direction);
            Assert.Equal(new[] { LanguageFilter }, read.FilterGuids);
            Assert.Equal(command.GetFilterSettings(LanguageFilter), read.GetFilterSettings(LanguageFilter));
        }

        [Fact]
        public void WriteObjectGivesBackTheSameTypesAndValues()
        {
            // One value of each kind WriteObject handles, including null, arrays, an enum and a
            // UTC DateTime; the Guid is new on each run.
            var values = new object[]
            {
                null, true, (byte)7, 'c', (short)-3, 42, 42u, 42L, 1.5, 2.5m, "text", Guid.NewGuid(),
                new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), new byte[] { 1, 2 }, new[] { "a", "b" },
                new[] { 1, -1 }, new uint[] { 3 }, ToolbarCommandTypeEnum.BlockEmail,
                // No surrogate handles a Pair, so it goes through the BinaryFormatter and its
                // FastSerializableObject data.
                new Pair<string, ToolbarClientTypeEnum>("first", ToolbarClientTypeEnum.Outlook)
            };
            var writer = new SerializationWriter(64);
            writer.WriteObject(values);
            // A dictionary is written after the array, so the reader must also stop exactly at the
            // end of the array.
            writer.Write(new Dictionary<string, object> { { "_filterState", (byte)2 } });

            var reader = new SerializationReader(writer.ToArray());
            Assert.Equal(values, reader.ReadObject());
            Assert.Equal((byte)2, reader.ReadDictionary<string, object>()["_filterState"]);
            // Zero remaining bytes shows that the two reads consumed everything the writer
            // produced.
            Assert.Equal(0, reader.BytesRemaining);
        }

        [Fact]
        public void ProxyDefaultsOnlyAtTheEndAndAPartValueThrows()
        {
            // Three data bytes are written: a byte 3 and a short 1.
            var writer = new SerializationWriter(16);
            writer.Write((byte)3);
            writer.Write((short)1);
            var proxy = new SerializationReaderProxy(new SerializationReader(writer.ToArray()));

            // The first byte is present, so the default 0 is not used and 3 comes back.
            Assert.Equal(3, proxy.ReadByte(0));
            // Two bytes remain, so the read is not defaulted; the type table after them is not data.
            Assert.Throws<EndOfStreamException>(() => proxy.ReadInt32(5));
            // The second call gets the default 5, because by then the proxy sees no data left.
            Assert.Equal(5, proxy.ReadInt32(5));
            // At the end, every typed read gives back the default it was passed.
            Assert.Equal(Guid.Empty, proxy.ReadGuid(Guid.Empty));
        }
    }
}
