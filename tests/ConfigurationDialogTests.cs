/*
 * Drives the add-in's configuration form and its pages without a user, checking what they show and
 * what they store. The constructor puts process state where the add-in's start-up would: it
 * snapshots the registry values, loads texts, registers the environment, settings manager and
 * background worker, and creates any missing page images; Dispose undoes all of this. Modal
 * windows block the calling code, so OnDialogs watches the open forms from a timer on the same
 * message loop and hands each new modal one to a handler, which Answering and ChoosingFile use to
 * answer message boxes and pick files. Handle calls private event handlers by reflection, and
 * StoreServerSettings plants a server answer for the test address.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook.Controls;
using PellaLor.Common.Policy.Filter.Language;
using PellaLor.Common.Policy.Filter.Language.Toolbar.Outlook;
using PellaLor.Common.Policy.Filter.Sender;
using PellaLor.Common.Policy.Filter.Sender.Toolbar.Outlook;
using PellaLor.Common.Resources.Text;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService;
using PellaLor.Exchange.Toolbar.Outlook.Resources;
using PellaLor.Exchange.Toolbar.Outlook.UI;
using Xunit;
using static PellaLor.Exchange.Toolbar.Outlook.Tests.AddinHarness;

namespace PellaLor.Exchange.Toolbar.Outlook.Tests
{
    // The add-in's singletons and registry key are process-wide: these tests run alone.
    [Collection(AddinHostCollection.Name)]
    public class ConfigurationDialogTests : IDisposable
    {
        private const string KEY = @"Software\PellaLor Enterprise\Exchange\Toolbar\Outlook";
        private const string ADDRESS = "user@example.com";
        /// <summary>
        /// The values the tests can change; each is read before any test runs and written back by
        /// Dispose, or deleted if it was absent.
        /// </summary>
        private static readonly string[] VALUES = { "UpdateType", "SynchronizationType", "PrimaryOwnerOfSettingsType", "LanguageID" };

        /// <summary>
        /// The shortest part of KEY that was missing under the current user, or null when the whole
        /// key existed; it decides whether Dispose deletes a tree or restores values.
        /// </summary>
        private readonly string _createdKey;
        private readonly Dictionary<string, object> _savedValues = new Dictionary<string, object>();
        private readonly List<string> _createdFiles = new List<string>();
        private readonly OutlookToolbarEnvironment _environment = new OutlookToolbarEnvironment(null);
        /// <summary>
        /// The true argument lets Activator call the nonpublic parameterless constructors of these
        /// two types.
        /// </summary>
        private readonly SettingsManager _settingsManager = (SettingsManager)Activator.CreateInstance(typeof(SettingsManager), true);
        private readonly AddinBackgroundWorker _worker = (AddinBackgroundWorker)Activator.CreateInstance(typeof(AddinBackgroundWorker), true);

        // As the add-in's start-up leaves things: its key, its texts, the three singletons, and the
        // page images (created as blanks where the Resources tree has none).
        public ConfigurationDialogTests()
        {
            // The first missing key of the path is removed again at the end.
            string[] parts = KEY.Split('\\');
            // Walks the path one segment at a time and stops at the first missing one: if
            // Software\PellaLor Enterprise\Exchange exists but nothing below it, _createdKey ends
            // as that path plus \Toolbar. An existing segment leaves it null, which keeps the loop
            // going.
            for (int i = 1; i <= parts.Length && _createdKey == null; i++)
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(string.Join("\\", parts, 0, i)))
                {
                    _createdKey = key == null ? string.Join("\\", parts, 0, i) : null;
                }
            }
            // CreateSubKey creates whatever is missing and opens the key for writing; GetValue
            // gives null for an absent value, which Dispose reads as delete.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY))
            {
                foreach (string name in VALUES)
                {
                    _savedValues[name] = key.GetValue(name);
                }
            }

            // Set only when none exists, so a source set by earlier code stays.
            if (TraceManager.TraceSource == null)
            {
                TraceManager.TraceSource = new TraceSource("ConfigurationDialogTests");
            }
            // The language IDs offered; 1031 is the one the language test selects.
            TextResource.Initialize(AppDomain.CurrentDomain.BaseDirectory, new[] { 2057, 1031, 1043, 1036, 3082, 1030 }, @"Resources\Common\Text");

            // The pages look up settings by this address, so it must match what
            // StoreServerSettings and the filter tests store under.
            _settingsManager.CurrentSmtpAddress = ADDRESS;
            ObjectContainer.RegisterSingleton<ToolbarEnvironment>(_environment);
            ObjectContainer.RegisterSingleton<SettingsManager>(_settingsManager);
            ObjectContainer.RegisterSingleton<AddinBackgroundWorker>(_worker);

            foreach (string image in new[] { "ConfigurationButtonFilters.png", "ConfigurationButtonSettings.png", "ConfigurationButtonOverview.png", "ConfigurationHeader.bmp", "ConfigurationHeaderCurves.bmp",
                                             "ConfigurationSettingsUpdateIcon.png", "ConfigurationSettingsSynchronizeIcon.png", "ConfigurationSettingsLanguageIcon.png", "ConfigurationSettingsPublicFoldersIcon.png", "ConfigurationOverviewStatisticsIcon.gif",
                                             @"Statistics\Icons\processed.gif", @"Statistics\Icons\blocked.gif", @"Statistics\Icons\ignored.gif", @"Statistics\Icons\spamratio.gif" })
            {
                string path = ResourcePathDefinitions.GetSolutionSpecificResource(@"Img\Toolbar\Outlook\" + image);
                // Only missing images are made, each a 1 by 1 PNG whatever its extension, and
                // recorded so Dispose deletes just those.
                if (!File.Exists(path))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (var bitmap = new Bitmap(1, 1))
                    {
                        bitmap.Save(path, ImageFormat.Png);
                    }
                    _createdFiles.Add(path);
                }
            }
        }

        public void Dispose()
        {
            _worker.EndSettingsSynchronizationHandling();
            _worker.EndUpdateCheckHandling();
            _createdFiles.ForEach(File.Delete);
            // When part of the path was created here, deleting that tree removes every value and
            // store written, so nothing is left to restore.
            if (_createdKey != null)
            {
                Registry.CurrentUser.DeleteSubKeyTree(_createdKey);
                return;
            }
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KEY, true))
            {
                foreach (KeyValuePair<string, object> value in _savedValues)
                {
                    if (value.Value == null)
                    {
                        // A value that did not exist before is removed; false keeps DeleteValue
                        // from throwing when the test never wrote it.
                        key.DeleteValue(value.Key, false);
                    }
                    else
                    {
                        key.SetValue(value.Key, value.Value);
                    }
                }
                // Removes the store StoreServerSettings creates; false tolerates its absence.
                key.DeleteSubKeyTree("MailboxStoreTest", false);
            }
        }

        // Hands each modal dialog the action opens to the handler, on the dialog's own loop.
        private static void OnDialogs(Action<Form> handle, Action action)
        {
            // A dialog stays in OpenForms across ticks until it closes, so this list keeps it from
            // reaching the handler twice.
            var seen = new List<Form>();
            using (var timer = new Timer { Interval = 50 })
            {
                // The Windows Forms timer ticks on this thread's message loop, which keeps running
                // inside ShowDialog, so the handler sees each dialog while the action is still
                // blocked in it.
                timer.Tick += delegate
                {
                    // The matches are copied with ToList first, as the handler may close forms and
                    // so change OpenForms.
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(form => form.Modal && !seen.Contains(form)).ToList())
                    {
                        seen.Add(dialog);
                        handle(dialog);
                    }
                };
                timer.Start();
                // The timer ticks only while the action runs and is disposed when it returns.
                action();
            }
        }

        // Calls a control's own handler as its button, link or key would.
        private static void Handle(object control, string handler, object sender, EventArgs e)
        {
            // Only nonpublic instance methods are searched; a wrong name makes GetMethod return
            // null and the call fail with NullReferenceException.
            control.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new[] { sender, e });
        }

        // Picks the file in the file dialog the action opens, as a user would. The dialog opens in
        // the file's own folder: Mono's dialog can hang on closing while it draws image thumbnails.
        private static void ChoosingFile(FileDialog dialog, string path, Action action)
        {
            dialog.InitialDirectory = Path.GetDirectoryName(path);
            OnDialogs(form =>
            {
                // The full path goes into the dialog's file name box and the open or save button
                // accepts it, as typing and clicking would.
                Field<ComboBox>(dialog, "fileNameComboBox").Text = path;
                Field<Button>(dialog, "openSaveButton").PerformClick();
            }, action);
        }

        // Answers every message box the action opens and returns their texts.
        private static List<string> Answering(DialogResult answer, Action action)
        {
            var texts = new List<string>();
            OnDialogs(box =>
            {
                // The text is read before the answer is set; setting DialogResult closes the modal
                // box with that answer. An empty list means the action showed no box.
                texts.Add(Field<string>(box, "msgbox_text"));
                box.DialogResult = answer;
            }, action);
            return texts;
        }

        // The server's system settings for ADDRESS, stored as its answer is, under a store of the address.
        private static void StoreServerSettings(params string[] keysAndValues)
        {
            // Ties a store to ADDRESS in the registry, under the key Dispose removes.
            using (RegistryKey store = Registry.CurrentUser.CreateSubKey(KEY + @"\MailboxStoreTest"))
            using (RegistryKey address = store.CreateSubKey("SmtpAddressTest"))
            {
                store.SetValue("MailboxStoreId", "test");
                address.SetValue("SmtpAddress", ADDRESS);
            }
            // Every answer carries settings version 1; the arguments follow as key, value pairs,
            // so an odd count would index past the end.
            var settings = new Dictionary<string, string> { { "toolbarsettingsversion", "1" } };
            for (int i = 0; i < keysAndValues.Length; i += 2)
            {
                settings[keysAndValues[i]] = keysAndValues[i + 1];
            }
            var command = new ParsedToolbarCommand();
            // The settings go in under this module id as the parsed answer for ADDRESS; pages
            // already open pick them up, as the overview test shows.
            command.SetFilterSettings(new Guid("e000835d-eefb-41e2-afea-d77c7795c78d"), settings);
            AddinConfiguration.SetParsedToolbarCommand(ADDRESS, command);
        }

        [Fact]
        public void DialogOfADisabledToolbarWarnsAndKeepsTheFiltersPageClosed()
        {
            _environment.ToolbarEnabled = TriState.False;
            var dialogs = new List<string>();
            bool filtersEnabled = true;

            using (var form = new ConfigurationForm())
            {
                // The first dialog seen is the form's own, with the filters button already
                // disabled; the second is the warning, answered OK, after which the close button
                // ends the form and ShowDialog returns OK.
                OnDialogs(dialog =>
                {
                    dialogs.Add(dialog.GetType().Name);
                    if (dialog is ConfigurationForm)
                    {
                        filtersEnabled = Field<Button>(dialog, "_btnFilterConfiguration").Enabled;
                    }
                    else
                    {
                        dialog.DialogResult = DialogResult.OK;
                        Field<Button>(form, "_btnClose").PerformClick();
                    }
                }, () => Assert.Equal(DialogResult.OK, form.ShowDialog()));
            }

            Assert.False(filtersEnabled);
            Assert.Equal(new[] { "ConfigurationForm", "WarningNotInitialisedForm" }, dialogs);
        }

        [Fact]
        public void SettingsPageKeepsTheStoredChoicesWhenOpened()
        {
            AddinConfiguration.UpdateType = ToolbarClientUpdateTypeEnum.NeverUpdate;
            AddinConfiguration.SynchronizationInterval = ToolbarClientSynchronizationTypeEnum.Every_Hour;
            AddinConfiguration.PrimaryOwnerOfSettings = ToolbarClientPrimaryOwnerOfSettingsEnum.Server;

            using (var page = new UCSettings())
            {
                // Every_Hour shows as index 4; the three stored values are unchanged afterwards,
                // so opening the page writes nothing different back.
                Assert.Equal(4, Field<ComboBox>(page, "_cbExchangeConfigurationSynchronizationInterval").SelectedIndex);
            }

            Assert.Equal(ToolbarClientUpdateTypeEnum.NeverUpdate, AddinConfiguration.UpdateType);
            Assert.Equal(ToolbarClientSynchronizationTypeEnum.Every_Hour, AddinConfiguration.SynchronizationInterval);
            Assert.Equal(ToolbarClientPrimaryOwnerOfSettingsEnum.Server, AddinConfiguration.PrimaryOwnerOfSettings);
        }

        [Fact]
        public void ChosenLanguageIsStoredAndTheOpenPagesChangeTheirTexts()
        {
            using (var settings = new UCSettings())
            using (var overview = new UCOverview())
            using (var filters = new UCFilters())
            {
                // All three pages are open before the language changes, so the overview and
                // filters pages must switch their texts in place.
                var languages = Field<ComboBox>(settings, "_cbSettingsLanguages");
                // Selects the entry whose value is "1031"; the update button's handler, called
                // directly, stores it and retexts the pages.
                languages.SelectedIndex = languages.Items.Cast<ImageComboItem>().ToList().FindIndex(item => item.ItemValue == "1031");
                Handle(settings, "_btnLanguageUpdate_Click", null, EventArgs.Empty);

                Assert.Equal(1031, AddinConfiguration.LanguageID);
                Assert.Equal("Statistik", Field<Control>(overview, "_grbStatistics").Text);
                Assert.Equal("Filter konfigurieren", Field<Control>(filters, "_btnConfigureFilter").Text);
            }
        }

        [Fact]
        public void OverviewShowsTheStatisticsTheServerSendsWhenTheyArrive()
        {
            using (var overview = new UCOverview())
            {
                // The overview exists before the settings are stored, so the values must reach the
                // open page.
                StoreServerSettings("toolbaruserprocessed", "2000", "toolbaruserblocked", "500");

                var values = Field<Label[,]>(overview, "_lblValues");
                // The ratio is blocked over processed, 500 / 2000 = 25, with one decimal and " %";
                // ignored was not sent and shows "0". The expected texts use the current culture,
                // so the group separator in 2000 follows the machine.
                Assert.Equal(new[] { 2000.ToString("N0"), 500.ToString("N0"), "0", 25D.ToString("0.0") + " %" }, Enumerable.Range(0, 4).Select(row => values[row, 1].Text));
            }
        }

        [Fact]
        public void SettingsPageDisablesWhatTheServerLocks()
        {
            // "0" locks a choice and "1" leaves it open: update type and settings owner are
            // locked, the synchronization interval is not.
            StoreServerSettings("toolbarclientinitupdateallowed", "0", "toolbarclientsynctypechangeallowed", "1", "toolbarclientsettingsownertypechangeallowed", "0");

            using (var page = new UCSettings())
            {
                Assert.False(Field<ComboBox>(page, "_cbUpdateType").Enabled);
                Assert.True(Field<ComboBox>(page, "_cbExchangeConfigurationSynchronizationInterval").Enabled);
                Assert.False(Field<ComboBox>(page, "_cbExchangeConfigurationPrimaryOwnerOfSettings").Enabled);
            }
        }

        [Fact]
        public void FiltersPageWaitsForTheServersAnswerBeforeListingTheFilters()
        {
            var sender = new SenderFilterUserSettings();
            // Only the sender filter's settings are placed for ADDRESS, straight into the
            // manager's private map.
            Field<Dictionary<string, Dictionary<Guid, IMailFilterUserSettingsOutlookToolbar>>>(_settingsManager, "_smtpAddressFilterSettingsMap")[ADDRESS] =
                new Dictionary<Guid, IMailFilterUserSettingsOutlookToolbar> { { sender.ModuleGuid, sender } };
            var dialogs = new List<string>();

            using (var form = new Form())
            using (var filters = new UCFilters())
            {
                form.Controls.Add(filters);
                // Showing the page brings up the wait dialog while the toolbar is not enabled; the
                // handler enables it, after which the page lists its one filter. Exactly one wait
                // dialog appears.
                OnDialogs(dialog =>
                {
                    dialogs.Add(dialog.GetType().Name);
                    _environment.ToolbarEnabled = TriState.True;
                }, form.Show);

                Assert.Equal(new[] { "WaitForInitialisationForm" }, dialogs);
                Assert.Single(Field<ListView>(filters, "_lvFilters").Items);
            }
        }

        [Fact]
        public void FiltersPageSendsTheChangedAdministrationsSettingsOnClose()
        {
            var language = new LanguageFilterUserSettings { FilterState = 1, SupportedLanguages = new[] { 1031, 1043 } };
            var sender = new SenderFilterUserSettings();
            Field<Dictionary<string, Dictionary<Guid, IMailFilterUserSettingsOutlookToolbar>>>(_settingsManager, "_smtpAddressFilterSettingsMap")[ADDRESS] =
                new Dictionary<Guid, IMailFilterUserSettingsOutlookToolbar> { { language.ModuleGuid, language }, { sender.ModuleGuid, sender } };
            // Enabled before showing, so the page lists the filters with no wait dialog.
            _environment.ToolbarEnabled = TriState.True;

            using (var form = new Form())
            using (var filters = new UCFilters())
            {
                form.Controls.Add(filters);
                form.Show();
                var list = Field<ListView>(filters, "_lvFilters");
                // The names are sorted before comparing, so the list's own order does not matter.
                Assert.Equal(new[] { "PellaLor Language Filter", "PellaLor Sender Filter" }, list.Items.Cast<ListViewItem>().Select(item => item.Text).OrderBy(text => text));

                // Each item's Tag is its administration control; configuring the selected item
                // puts that control first in the panel.
                ListViewItem languageItem = list.Items.Cast<ListViewItem>().Single(item => item.Tag is LanguageFilterOutlookAdministration);
                languageItem.Selected = true;
                Field<Button>(filters, "_btnConfigureFilter").PerformClick();
                Assert.Same(languageItem.Tag, Field<Panel>(filters, "_pnlAdministration").Controls[0]);

                // Choosing only-receive changes FilterState from 1 to 0; closing the page is what
                // sends the change.
                Field<RadioButton>(languageItem.Tag, "_rdbOnlyReceive").PerformClick();
                filters.Close();
            }

            // The manager now holds a new settings object with the changed state and the languages
            // kept.
            var saved = (LanguageFilterUserSettings)_settingsManager.GetMailFilterUserSettings(language.ModuleGuid, ADDRESS);
            Assert.NotSame(language, saved);
            Assert.Equal(0, saved.FilterState);
            Assert.Equal(new[] { 1031, 1043 }, saved.SupportedLanguages);
        }

        [Fact]
        public void SenderFilterAddRefusesTheOppositeListsEntryAndAsksAboutAnInvalidOne()
        {
            var settings = new SenderFilterUserSettings { UserBlackListEmails = new[] { "spam@example.com" } };
            using (var administration = new SenderFilterOutlookAdministration { FilterSettings = settings })
            {
                var text = Field<TextBox>(administration, "_txtWhitelistEmail");
                var whitelist = Field<ListBox>(administration, "_lstWhitelistEmails");
                Action add = () => Handle(administration, "OnAddItemButtonClicked", Field<Button>(administration, "_btnWhitelistEmailAdd"), EventArgs.Empty);

                text.Text = "Spam@Example.com";
                Assert.Equal(new[] { "E-mail address already exist in blacklist e-mails" }, Answering(DialogResult.OK, add));
                text.Text = "no address";
                // An invalid address asks first; answering No leaves the list and DataChanged
                // untouched.
                Assert.Equal(new[] { "This is not a valid e-mail. Do you wish to add the e-mail to the list anyway?" }, Answering(DialogResult.No, add));
                Assert.Empty(whitelist.Items);
                Assert.False(administration.DataChanged);

                // The spaces are trimmed and the address lowercased, then added with no message;
                // entering it again with Return neither adds a second entry nor shows a box.
                text.Text = " Friend@Example.com ";
                Assert.Empty(Answering(DialogResult.OK, add));
                text.Text = "friend@example.com";
                Assert.Empty(Answering(DialogResult.OK, () => Handle(administration, "OnTextBoxKeyDown", text, new KeyEventArgs(Keys.Return))));
                Assert.Equal(new[] { "friend@example.com" }, whitelist.Items.Cast<string>());
                Assert.True(administration.DataChanged);
                // The settings object follows the list at once.
                Assert.Equal(new[] { "friend@example.com" }, ((SenderFilterUserSettings)administration.FilterSettings).UserWhiteListEmails);
            }
        }

        [Fact]
        public void SenderFilterImportTakesNewValidEntriesAndExportWritesThemBack()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string file = Path.Combine(Directory.CreateDirectory(folder).FullName, "list.txt");
            var settings = new SenderFilterUserSettings { UserBlackListEmails = new[] { "spam@example.com" } };
            using (var form = new Form())
            using (var administration = new SenderFilterOutlookAdministration { FilterSettings = settings })
            {
                form.Controls.Add(administration);
                form.Show();
                var open = Field<OpenFileDialog>(administration, "_dlgOpenFile");
                Action import = () => Handle(administration, "OnImportLinkClicked", Field<LinkLabel>(administration, "_lnkWhitelistEmailsImport"), null);

                File.WriteAllText(file, "B@y.org;spam@example.com,no address\r\na@x.com\n\nb@y.org");
                ChoosingFile(open, file, import);
                Assert.Equal(new[] { "a@x.com", "b@y.org" }, Field<ListBox>(administration, "_lstWhitelistEmails").Items.Cast<string>());

                // An import that adds nothing keeps the earlier change marked.
                File.WriteAllText(file, "a@x.com");
                ChoosingFile(open, file, import);
                Assert.True(administration.DataChanged);

                // The file is deleted first, so its content afterwards comes from the export
                // alone, the entries joined by ';'.
                File.Delete(file);
                ChoosingFile(Field<SaveFileDialog>(administration, "_dlgSaveFile"), file, () => Handle(administration, "OnExportLinkClicked", Field<LinkLabel>(administration, "_lnkWhitelistEmailsExport"), null));
                Assert.Equal("a@x.com;b@y.org", File.ReadAllText(file));
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SenderFilterWhitelistOnUnblockChoiceIsAChange()
        {
            using (var administration = new SenderFilterOutlookAdministration { FilterSettings = new SenderFilterUserSettings() })
            {
                var check = Field<CheckBox>(administration, "_chkWhitelistEmailAddressOnUnblock");
                // Invoking Control.OnClick dispatches to the check box's own override, so it
                // handles a click as from the user without the control being shown.
                typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(check, new object[] { EventArgs.Empty });

                Assert.True(administration.DataChanged);
            }
        }
    }
}
