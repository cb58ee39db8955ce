/*
 * Round-trips filter settings through the extended JSON writer and reader. Each settings object
 * writes itself with JsonSerialize, and a fresh instance reads the text back with JsonDeserialize;
 * the generic direction collection goes through the shared configured serializer instead. The
 * tests pin down what comes back changed, such as sorted lists and empty instead of unset lists.
 * They also check that unknown properties, nested ones included, are skipped without disturbing
 * the properties around them.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Policy.Filter.Language;
using PellaLor.Common.Policy.Filter.Sender;
using PellaLor.Common.Policy.Settings;
using Xunit;

namespace PellaLor.Exchange.Toolbar.Outlook.Tests
{
    public class JsonSettingsTests
    {
        /// <summary>
        /// Runs a serialize callback against a string buffer and returns the text; the reader below
        /// is built with the same flag.
        /// </summary>
        static string Write(System.Action<JsonWriter> serialize)
        {
            StringWriter text = new StringWriter();
            serialize(new JsonTextWriterEx(text, true));
            return text.ToString();
        }

        static JsonReader Reader(string json)
        {
            return new JsonTextReaderEx(new StringReader(json), true);
        }

        [Fact]
        public void SenderFilterUserSettingsKeepTheirListsThroughJson()
        {
            SenderFilterUserSettings settings = new SenderFilterUserSettings();
            settings.UserWhiteListEmails = new[] { "b@x.com", "a@x.com" };
            settings.UserBlackListDomains = new[] { "spam.com" };
            settings.WhitelistEmailAddressOnUnblock = false;

            SenderFilterUserSettings read = new SenderFilterUserSettings();
            read.JsonDeserialize(Reader(Write(settings.JsonSerialize)));

            // The whitelist comes back sorted ("b" then "a" reads as "a" then "b"); a list never
            // set reads as empty, not null, and the false flag survives.
            Assert.Equal(new[] { "a@x.com", "b@x.com" }, read.UserWhiteListEmails);
            Assert.Equal(new[] { "spam.com" }, read.UserBlackListDomains);
            Assert.Empty(read.UserWhiteListDomains);
            Assert.False(read.WhitelistEmailAddressOnUnblock);
        }

        [Fact]
        public void LanguageFilterSettingsKeepStateAndLanguagesThroughJson()
        {
            LanguageFilterSettings settings = new LanguageFilterSettings { FilterState = 2, LanguageIDs = new uint[] { 9, 7 }, SupportedLanguages = new[] { 1, 2, 3 } };

            LanguageFilterSettings read = new LanguageFilterSettings();
            read.JsonDeserialize(Reader(Write(settings.JsonSerialize)));

            Assert.Equal(2, read.FilterState);
            // Language ids come back ascending (9, 7 reads as 7, 9), while the state and the
            // supported languages keep their values.
            Assert.Equal(new uint[] { 7, 9 }, read.LanguageIDs);
            Assert.Equal(new[] { 1, 2, 3 }, read.SupportedLanguages);
        }

        [Fact]
        public void MailDirectionSettingsCollectionKeepsItsListsThroughTheSerializer()
        {
            MailDirectionSettingsCollection<PolicyMailFilterSettings> collection = new MailDirectionSettingsCollection<PolicyMailFilterSettings>();
            // The counts read back (1, 0, 2) show three lists: one entry in the first, none in the
            // middle one, two in the last.
            collection.First().Add(new PolicyMailFilterSettings());
            collection.Last().Add(new PolicyMailFilterSettings());
            collection.Last().Add(new PolicyMailFilterSettings());
            string json = Write(w => JSONSerializerConfiguration.Serializer.Serialize(w, collection));

            MailDirectionSettingsCollection<PolicyMailFilterSettings> read =
                JSONSerializerConfiguration.Serializer.Deserialize<MailDirectionSettingsCollection<PolicyMailFilterSettings>>(Reader(json));

            Assert.Equal(new[] { 1, 0, 2 }, read.Select(l => l.Count));
            // Serializing the read collection again must give exactly the same text, so nothing is
            // lost or reordered on the way.
            Assert.Equal(json, Write(w => JSONSerializerConfiguration.Serializer.Serialize(w, read)));
        }

        [Fact]
        public void AnUnknownPropertyWithANestedObjectIsSkippedWhole()
        {
            // The unknown property holds an array under a known key name and a nested object; its
            // trailing comma keeps the JSON valid wherever it is placed in front of another
            // property.
            const string unknown = "\"Later\":{\"UWLE\":[\"nested@x.com\"],\"Inner\":{\"A\":1}},";
            SenderFilterUserSettings settings = new SenderFilterUserSettings();
            settings.UserWhiteListEmails = new[] { "a@x.com" };
            settings.WhitelistEmailAddressOnUnblock = false;

            SenderFilterUserSettings read = new SenderFilterUserSettings();
            // Index 1 is just after the writer's opening brace, so the unknown property comes
            // ahead of every known one.
            read.JsonDeserialize(Reader(Write(settings.JsonSerialize).Insert(1, unknown)));

            Assert.Equal(new[] { "a@x.com" }, read.UserWhiteListEmails);
            Assert.False(read.WhitelistEmailAddressOnUnblock);

            MailDirectionSettingsCollection<PolicyMailFilterSettings> collection = new MailDirectionSettingsCollection<PolicyMailFilterSettings>();
            collection.Last().Add(new PolicyMailFilterSettings());
            string json = Write(w => JSONSerializerConfiguration.Serializer.Serialize(w, collection));
            // For the collection the unknown property goes directly in front of the "Data"
            // property name.
            int data = json.IndexOf("\"Data", System.StringComparison.Ordinal);

            MailDirectionSettingsCollection<PolicyMailFilterSettings> readCollection =
                JSONSerializerConfiguration.Serializer.Deserialize<MailDirectionSettingsCollection<PolicyMailFilterSettings>>(Reader(json.Insert(data, unknown)));

            // Only the last list held an entry, so counts 0, 0, 1 show the skip left the real data
            // intact.
            Assert.Equal(new[] { 0, 0, 1 }, readCollection.Select(l => l.Count));
        }
    }
}
