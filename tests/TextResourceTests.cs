/*
 * Checks the text resource layer, with the internal filter resources reached by reflection.
 * Language files are loaded from the installation folder and a partner folder is layered over
 * them. Texts that no file holds fall back to English, |name| markers become format arguments, and
 * |SEP| lists are split into arrays. The add-in's own texts are checked too, since they are built
 * from the product name and from each other.
 */
using System;
using System.IO;
using System.Reflection;
using PellaLor.Common.Resources.Text;
using PellaLor.Exchange.Toolbar.Outlook.Resources.Text;
using Xunit;

namespace PellaLor.Exchange.Toolbar.Outlook.Tests
{
    public class TextResourceTests
    {
        private const string SENDER = "PellaLor.Common.Policy.Filter.Sender.SenderFilterTextResource";
        private const string LANGUAGE = "PellaLor.Common.Policy.Filter.Language.LanguageFilterTextResource";

        // The filter text resources are internal; they are called as the program calls them.
        private static string GetText(string type, int languageID, int textID)
        {
            // The type is looked up in the assembly that holds TextResource, and its non-public
            // static GetText(languageID, textID) is invoked. A wrong type or method name gives
            // null here and then a NullReferenceException rather than an assertion message.
            MethodInfo getText = typeof(TextResource).Assembly.GetType(type).GetMethod("GetText", BindingFlags.Static | BindingFlags.NonPublic);
            return (string)getText.Invoke(null, new object[] { languageID, textID });
        }

        [Fact]
        public void LoadedLanguageFileWinsAndMissingTextsFallBackToEnglish()
        {
            string installationPath = AppDomain.CurrentDomain.BaseDirectory;
            // A fresh GUID folder under PartnerText keeps runs from picking up each other's files,
            // and the finally block removes it.
            string partnerFolder = Path.Combine("PartnerText", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(installationPath, partnerFolder));
            // The file is named after LCID 1031. It replaces text 3 of the sender filter section
            // and adds the |SEP| list 201 to the common phrases.
            File.WriteAllText(Path.Combine(installationPath, partnerFolder, "1031.txt"), "[CommonMailFilterSenderFilter]\n3=Positivliste\n[CommonPhrases]\n201=Eingehend|SEP|Ausgehend\n");

            // The partner path is given relative to the installation path, with backslashes and a
            // trailing backslash, and is added to the TextResource that Initialize returns.
            try
            {
                // As the bootstrapper does: the shipped files, then a partner folder on top of them.
                TextResource.Initialize(installationPath, new[] { 2057, 1031 }, @"Resources\Common\Text")
                            .AddResourcePath(partnerFolder.Replace('/', '\\') + @"\", TextResource.TextResourceItem.TextResourceTypeEnum.FileResource);

                Assert.Equal("E-Mail-Adressen", GetText(SENDER, 1031, 5));                 // shipped German file
                Assert.Equal("Positivliste", GetText(SENDER, 1031, 3));                    // partner file wins
                // German text 9 comes back in English, the fallback for texts that neither loaded
                // German file holds.
                Assert.Equal("Not a valid e-mail address", GetText(SENDER, 1031, 9));      // in no file
                Assert.Equal("E-mail addresses", GetText(SENDER, 2057, 5));
                Assert.Equal("Hinzufügen", CommonPhrases.GetText(1031, CommonPhraseID.Add));
                // The partner file's entry 201 is split at |SEP| into its two parts.
                Assert.Equal(new[] { "Eingehend", "Ausgehend" }, CommonPhrases.GetMultipleEntryText(1031, 201));
                Assert.Equal("Niederländisch", TextResource.GetLanguageNameTranslated(1031, (TextResource.LCIDEnum)1043));
                // AvailableLanguages lists exactly the two LCIDs passed to Initialize, in that
                // order.
                Assert.Equal(new[] { 2057, 1031 }, TextResource.AvailableLanguages);
            }
            finally
            {
                // The folder is deleted recursively so that later runs and tests start without the
                // partner file.
                Directory.Delete(Path.Combine(installationPath, partnerFolder), true);
            }
        }

        [Fact]
        public void TokensBecomeTheCallersFormatArgumentsInOrder()
        {
            // Each marker becomes the next placeholder, repeats included, so the second |A|
            // becomes {2} and does not reuse {0}.
            Assert.Equal("{0} and {1} and {2}", TextResource.GetText(2057, "None", 0, "|A| and |/B| and |A|"));

            // Nine markers, nine arguments: the help text with the filter name and its headings.
            string help = GetText(SENDER, 2057, int.MinValue);
            // The markers are filled, so the filter name and the bold headings appear as plain
            // text in the help.
            Assert.StartsWith("PellaLor Sender Filter functions as a \"safety control\"", help);
            Assert.Contains("<br/><br/><b>Whitelist</b><br/>Add or remove", help);

            // Six markers; the last is the first entry of the |SEP| list 201.
            Assert.EndsWith("the PellaLor Sender Filter must have been added to the Inbound filter list.", GetText(SENDER, 2057, 45));
            Assert.Equal(new[] { "Inbound", "Outbound" }, CommonPhrases.GetMultipleEntryText(2057, 201));

            // The language filter resource is looked up the same way, with its own text ID 5.
            string languageHelp = GetText(LANGUAGE, 2057, 5);
            Assert.StartsWith("The PellaLor Language Filter makes it possible", languageHelp);
            Assert.Contains("<br/><br/>Simply select the \"Only receive e-mails written in these languages\" checkbox", languageHelp);
        }

        [Fact]
        public void IsoLanguageCodeOfTheLcid()
        {
            // LCIDs 2057 and 1031 map to the two-letter codes of their languages, with no region
            // part.
            Assert.Equal("en", TextResource.ISO639_1_LanguageCode(2057));
            Assert.Equal("de", TextResource.ISO639_1_LanguageCode(1031));
        }

        [Fact]
        public void AddinTextsTakeTheirCallersArgumentsAndSplitIntoTheSettingsChoices()
        {
            // The expected texts begin with the configured product name, so the assertions follow
            // it rather than a fixed string.
            string productName = Outlook.AddinConfiguration.ProductName;

            string cacheMode = AddinModuleTextResources.GetText(2057, AddinModuleTextResources.TextIDCacheModeWarningDescription);
            Assert.StartsWith(productName + " has detected that your Outlook is communicating with Exchange using the <i><b>Cache Mode</b></i> setting.<br/><br/>", cacheMode);
            Assert.EndsWith("occasionally.<br/><br/>Disable Cache Mode?", cacheMode);

            // Choice texts come back as arrays in display order; the synchronization interval list
            // is checked only for its count of six.
            Assert.Equal(new[] { "Ask me first", "Update automatically", "Never update" }, AddinModuleTextResources.GetMultipleEntryText(2057, AddinModuleTextResources.TextIDUpdateTypeChoices));
            Assert.Equal(6, AddinModuleTextResources.GetMultipleEntryText(2057, AddinModuleTextResources.TextIDSynchronizationIntervalChoices).Length);
            Assert.Equal(new[] { "Toolbar", "Server" }, AddinModuleTextResources.GetMultipleEntryText(2057, AddinModuleTextResources.TextIDPrimaryOwnerOfSettingsChoices));

            // The explanations are built from their own texts, the extended one on top of the other.
            string why = AddinModuleTextResources.GetText(2057, AddinModuleTextResources.WhyAmISeeingThisExplanation);
            Assert.StartsWith(productName, why);
            // The extended explanation must begin with the whole plain one.
            Assert.StartsWith(why, AddinModuleTextResources.GetText(2057, AddinModuleTextResources.WhyAmISeeingThisExplanationExtended));
            Assert.DoesNotContain("statistics", why);
        }
    }
}
