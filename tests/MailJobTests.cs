/*
 * Drives the add-in end to end the way a user would. Each session test opens an AddinSession,
 * which creates a separate AppDomain with a MailJobRun inside it and calls that MailJobRun through
 * a remote reference. MailJobRun builds a mail profile from text lines and starts the service and
 * the host. It then finds ribbon, command bar and context menu controls by caption, clicks them,
 * and waits for service requests and dialogs while pumping messages. Results come back across the
 * domain boundary as string arrays or as the serializable Request and SenderLists; two tests call
 * SenderFilterUserSettings and the store cache lookup directly instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Win32;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook.Controls;
using PellaLor.Common.Policy.Filter.Sender;
using PellaLor.Enterprise.Toolbar.Outlook.Mailbox;
using PellaLor.Exchange.Toolbar.Outlook.Mailbox.Redemption;
using Stubs.Host;
using Stubs.Mail;
using Xunit;

namespace PellaLor.Exchange.Toolbar.Outlook.Tests
{
    /// <summary>The mail jobs (Block, Unblock, white/blacklist, Empty SPAM folder, Dump EML, folder switch, Send/Receive) as a user runs them.</summary>
    [Collection(AddinHostCollection.Name)]
    public class MailJobTests
    {
        /// <summary>
        /// With nothing selected Block sends no request; with two mails it moves both, still
        /// unread, behind the mail already in Deleted Items and reports them in one BlockEmail
        /// request.
        /// </summary>
        [Fact]
        public void BlockMovesTheSelectedMailsToDeletedItemsAndReportsEachToTheService()
        {
            using (var outlook = new AddinSession())
            {
                outlook.Run.Click("ribbon", "Block");
                outlook.Run.Pump(300);
                // The 300 ms pump gives a stray request time to arrive, so the empty result is not
                // simply too early.
                Assert.Empty(outlook.Run.Requests(ToolbarCommandTypeEnum.BlockEmail));

                outlook.Run.Select("Prize", "Pills");
                outlook.Run.Click("ribbon", "Block");
                Request block = outlook.Run.WaitFor(ToolbarCommandTypeEnum.BlockEmail);

                Assert.Equal(new[] { "Quarterly figures" }, outlook.Run.Mails("Inbox"));
                Assert.Equal(new[] { "Old news", "Pills (unread)", "Prize (unread)" }, outlook.Run.Mails("Deleted Items"));
                Assert.Contains("ApplyMailActionsForm", outlook.Run.Dialogs());
                // "n|" and per mail EntryID, subject, internet message id, search key and three more fields, in hex.
                string[] fields = block.Actions.Split('|');
                // fields[0] is the mail count; each mail then takes seven fields, so the first
                // mail uses indexes 1 to 7 and the second 8 to 14.
                Assert.Equal("2", fields[0]);
                // Pills is reported first, the same order in which the mails reach Deleted Items,
                // although Prize was selected first.
                Assert.Equal(new[] { "Pills", "Prize" }, new[] { Text(fields[2]), Text(fields[9]) });
                // These ids are the "<sender>" values Start gave every mail.
                Assert.Equal(new[] { "<pills@pharma.example>", "<prize@prizes.example>" }, new[] { Text(fields[3]), Text(fields[10]) });
                // The reported EntryIDs are the ones the mails carry in Deleted Items after the
                // move; Skip(1) passes over "Old news".
                Assert.Equal(outlook.Run.EntryIDs("Deleted Items").Skip(1), new[] { Text(fields[1]), Text(fields[8]) });
                // A search key of 32 hex characters is 16 bytes.
                Assert.All(new[] { fields[4], fields[11] }, searchKey => Assert.Equal(32, searchKey.Length));
            }
        }

        /// <summary>
        /// Clicking Block on the read ribbon of an open inspector moves that one mail and closes
        /// the inspector, which the Closed handler set up in Open records.
        /// </summary>
        [Fact]
        public void BlockFromTheInspectorMovesTheOpenMailAndClosesIt()
        {
            using (var outlook = new AddinSession())
            {
                outlook.Run.Open("Prize");
                outlook.Run.Click("read", "Block");

                Assert.Equal(new[] { "Prize" }, outlook.Run.WaitFor(ToolbarCommandTypeEnum.BlockEmail).Subjects);
                Assert.Equal(new[] { "Old news", "Prize (unread)" }, outlook.Run.Mails("Deleted Items"));
                Assert.False(outlook.Run.InspectorOpen);
            }
        }

        /// <summary>
        /// Unblocking from Deleted Items moves the mail to the Inbox marked unread although it had
        /// been read; in the Inbox itself Unblock only shows a message box.
        /// </summary>
        [Fact]
        public void UnblockMovesToTheInboxUnreadAndWhitelistsTheSenderButRefusesMailsInTheInbox()
        {
            using (var outlook = new AddinSession())
            {
                outlook.Run.Show("Deleted Items");
                outlook.Run.Select("Old news");
                outlook.Run.Click("ribbon", "Unblock");
                Request unblock = outlook.Run.WaitFor(ToolbarCommandTypeEnum.UnblockEmail);

                Assert.Equal(new[] { "Old news" }, unblock.Subjects);
                Assert.Contains("Old news (unread)", outlook.Run.Mails("Inbox"));
                Assert.Empty(outlook.Run.Mails("Deleted Items"));
                // WhitelistEmailAddressOnUnblock (the service's default) whitelists the sender first.
                Assert.Contains("{4881eb23-2c55-44f8-ae1d-40bfe93693e1}::UWLE=news@daily.example,", outlook.Run.Requests(ToolbarCommandTypeEnum.FilterSettings).Last().DataLines);

                outlook.Run.Show("Inbox");
                outlook.Run.Select("Quarterly figures");
                outlook.Run.Click("ribbon", "Unblock");
                outlook.Run.WaitForDialog("MessageBoxForm");

                // Still only the first request: the refused Unblock sent none.
                Assert.Single(outlook.Run.Requests(ToolbarCommandTypeEnum.UnblockEmail));
                Assert.Contains("Quarterly figures", outlook.Run.Mails("Inbox"));
            }
        }

        /// <summary>
        /// A mail is queued in the pst store's Outbox first, so the Send/Receive after a sender
        /// list change shows by that mail reaching Sent Items.
        /// </summary>
        [Fact]
        public void WhitelistAndBlacklistFromTheRibbonMoveTheSenderBetweenTheListsAndRunSendReceive()
        {
            using (var outlook = new AddinSession())
            {
                outlook.Run.Submit("Personal Folders", "Waiting in the Outbox");
                outlook.Run.Select("Prize", "Pills");
                outlook.Run.Click("ribbon", "Blacklist domain");
                // The domains of both selected senders go to the blacklist in one FilterSettings
                // request.
                Assert.Equal("UBLD=pharma.example,prizes.example,", outlook.Run.WaitForSenderLists().UBLD);
                // The simulated Send/Receive runs the transport; the one-time notice follows.
                outlook.Run.WaitForDialog("FirstTimeSendReceiveInformationMessageBox");
                Assert.Equal(new[] { "Waiting in the Outbox" }, outlook.Run.Mails("Personal Folders/Sent Items"));
                // Once the notice has been shown, FirstTimeStartup reads "False" in the add-in's
                // registry key.
                Assert.Equal("False", outlook.Run.RegistryValue("FirstTimeStartup"));

                outlook.Run.Select("Pills");
                outlook.Run.Click("context", "Whitelist domain");
                SenderLists lists = outlook.Run.WaitForSenderLists();
                // Whitelisting pharma.example removes it from the blacklist in the same request.
                Assert.Equal("UWLD=pharma.example,", lists.UWLD);
                Assert.Equal("UBLD=prizes.example,", lists.UBLD);
                // 1.8 s of pumping after the second list change still leaves the notice recorded
                // only once.
                outlook.Run.Pump(1800);
                Assert.Single(outlook.Run.Dialogs(), "FirstTimeSendReceiveInformationMessageBox");
            }
        }

        [Fact]
        public void WhitelistAndBlacklistFromTheClassicCommandBarAndContextMenu()
        {
            using (var outlook = new AddinSession("12.0.0.0"))
            {
                outlook.Run.Select("Prize");
                outlook.Run.Click("bar", "Blacklist e-mail address");
                Assert.Equal("UBLE=prize@prizes.example,", outlook.Run.WaitForSenderLists().UBLE);

                // Prize is still selected; whitelisting its address takes it off the blacklist,
                // which leaves "UBLE=" with no entries.
                outlook.Run.Click("context", "Whitelist e-mail address");
                SenderLists lists = outlook.Run.WaitForSenderLists();
                Assert.Equal("UWLE=prize@prizes.example,", lists.UWLE);
                Assert.Equal("UBLE=", lists.UBLE);

                outlook.Run.Select("Pills");
                outlook.Run.Click("bar", "Block");
                Assert.Equal(new[] { "Pills" }, outlook.Run.WaitFor(ToolbarCommandTypeEnum.BlockEmail).Subjects);
            }
        }

        /// <summary>
        /// The SPAM folder here is the primary mailbox's Junk E-mail: its subjects are reported in
        /// folder order and the folder ends up empty.
        /// </summary>
        [Fact]
        public void EmptySpamFolderEmptiesTheUsersJunkFolderAtTheService()
        {
            using (var outlook = new AddinSession())
            {
                Assert.True(outlook.Run.Enabled("ribbon", "Empty SPAM folder"));
                outlook.Run.Click("ribbon", "Empty SPAM folder");

                Assert.Equal(new[] { "Replica watches", "Business proposal" }, outlook.Run.WaitFor(ToolbarCommandTypeEnum.EmptyPellaLorFolder).Subjects);
                Assert.Empty(outlook.Run.Mails("Junk E-mail"));
            }
        }

        [Fact]
        public void EmptySpamFolderNeedsServerVersion5004()
        {
            using (var outlook = new AddinSession(serverVersion: "5.0.0.3"))
            {
                Assert.True(outlook.Run.Enabled("ribbon", "Block"));
                Assert.False(outlook.Run.Enabled("ribbon", "Empty SPAM folder"));
            }
        }

        /// <summary>
        /// DumpEml=True in the registry makes the context menu offer "Dump as EML"; the files in
        /// EmlDump under the base directory are numbered from 1 in selection order.
        /// </summary>
        [Fact]
        public void DumpEmlWritesEachSelectedMailAsEmlFile()
        {
            using (var outlook = new AddinSession(registryValues: "DumpEml=True"))
            {
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EmlDump");
                try
                {
                    outlook.Run.Select("Quarterly figures", "Prize");
                    outlook.Run.Click("context", "Dump as EML");

                    Assert.Equal(new[] { "1.eml", "2.eml" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name));
                    Assert.Contains("Subject: Quarterly figures", File.ReadAllText(Path.Combine(folder, "1.eml")));
                    Assert.Contains("Subject: Prize", File.ReadAllText(Path.Combine(folder, "2.eml")));
                }
                finally
                {
                    // The dump folder is deleted with its files, so a later run starts without
                    // them.
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void FolderSwitchEnablesTheButtonsByTheKindOfStore()
        {
            // The delegate's address is disabled at the service and the registry allows public
            // folders; the path order switches between kinds of store, so each state is reached
            // from a different one.
            using (var outlook = new AddinSession(registryValues: "DisablePublicFolders=False", disabled: "carol@contoso.test"))
            {
                var enabled = new List<string>();
                foreach (string folder in new[] { "Personal Folders/Inbox", "Public Folders/Sales/Quotes", "Public Folders/Announcements", "Inbox", "Mailbox - Carol Delegate/Inbox", "Public Folders/Sales" })
                {
                    outlook.Run.Show(folder);
                    enabled.Add(folder + ": " + outlook.Run.Enabled("ribbon", "Block") + " " + outlook.Run.Enabled("ribbon", "Empty SPAM folder"));
                }

                // Expected: the pst store is off; Sales/Quotes is on like its mail-enabled parent
                // Sales although it has no address of its own; Announcements is off; the primary
                // Inbox is on; the delegate mailbox is off.
                Assert.Equal(new[]
                {
                    "Personal Folders/Inbox: False False",
                    "Public Folders/Sales/Quotes: True True",
                    "Public Folders/Announcements: False False",
                    "Inbox: True True",
                    "Mailbox - Carol Delegate/Inbox: False False",
                    "Public Folders/Sales: True True",
                }, enabled);
            }
        }

        /// <summary>
        /// FireToolbarEvents returns whether the lists changed: an entry added to one list leaves
        /// the opposite list, a repeat changes nothing, and Unblock with
        /// WhitelistEmailAddressOnUnblock off adds nothing.
        /// </summary>
        [Fact]
        public void WhitelistingMovesAnEntryFromTheOppositeListAndReportsOnlyChanges()
        {
            var settings = new SenderFilterUserSettings { UserBlackListEmails = new[] { "a@x.test" }, UserWhiteListDomains = new[] { "y.test" } };

            Assert.True(settings.FireToolbarEvents(ToolbarCommandTypeEnum.WhitelistEmailAddress, new[] { "a@x.test" }));
            Assert.True(settings.FireToolbarEvents(ToolbarCommandTypeEnum.BlacklistDomain, new[] { "y.test" }));
            Assert.False(settings.FireToolbarEvents(ToolbarCommandTypeEnum.BlacklistDomain, new[] { "y.test" }));
            settings.WhitelistEmailAddressOnUnblock = false;
            Assert.False(settings.FireToolbarEvents(ToolbarCommandTypeEnum.UnblockEmail, new[] { "b@x.test" }));

            Assert.Equal(new[] { "a@x.test" }, settings.UserWhiteListEmails);
            Assert.Empty(settings.UserBlackListEmails);
            Assert.Empty(settings.UserWhiteListDomains);
            Assert.Equal(new[] { "y.test" }, settings.UserBlackListDomains);
        }

        [Fact]
        public void AFolderStoreIdExtendingACachedStoreIdFindsThatStore()
        {
            // A new AppDomain keeps the ObjectContainer registration and the store cache inside it
            // and is unloaded afterwards; the lambda runs there, so its results come back through
            // the domain's data slot as a string array.
            AppDomain domain = AppDomain.CreateDomain("Store lookup", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(() =>
                {
                    var environment = new OutlookToolbarEnvironment(null);
                    ObjectContainer.RegisterSingleton<ToolbarEnvironment>(environment);
                    var store = new MailboxStore("00AB01", "Mailbox", StoreTypeEnum.PrimaryExchangeMailbox, TriState.True, new List<string> { "a@x.test" }, new List<string>(), true, "server");
                    environment.SetCachedMailboxStores(new Dictionary<Pair<string, StoreTypeEnum>, MailboxStore> { { new Pair<string, StoreTypeEnum>(store.StoreID, store.Type), store } });
                    var provider = new RedemptionProvider(null);
                    // The cache hands out copies: the store is known by its id.
                    Func<StoreTypeEnum, bool, string> find = (type, useHeuristics) => provider.GetCachedMailboxStore(new Pair<string, StoreTypeEnum>("00AB01FF", type), useHeuristics, null)?.StoreID;
                    // With heuristics, "00AB01FF" of the same type finds the cached "00AB01" it
                    // starts with; another type, or no heuristics, finds nothing.
                    AppDomain.CurrentDomain.SetData("found", new[] { find(StoreTypeEnum.PrimaryExchangeMailbox, true), find(StoreTypeEnum.PstUnicode, true), find(StoreTypeEnum.PrimaryExchangeMailbox, false) });
                });
                Assert.Equal(new[] { "00AB01", null, null }, (string[])domain.GetData("found"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Fields of the applyactionv2 value are hex; this turns one of them back into UTF-8 text.
        /// </summary>
        private static string Text(string hex)
        {
            return Encoding.UTF8.GetString(PropertyTags.FromHex(hex));
        }
    }

    /// <summary>One request the service handled, as the tests see it.</summary>
    [Serializable]
    public sealed class Request
    {
        /// <summary>
        /// Arrays copied from the service's request, so a Request crosses the AppDomain boundary by
        /// value as a snapshot.
        /// </summary>
        public string[] DataLines;
        public string[] Subjects;

        /// <summary>Block/Unblock: the applyactionv2 value.</summary>
        public string Actions
        {
            // Single throws unless exactly one data line holds the marker; the text after the
            // marker is returned, so "k::applyactionv2=2|..." gives "2|...".
            get { return DataLines.Single(line => line.Contains("::applyactionv2=")).Split(new[] { "::applyactionv2=" }, StringSplitOptions.None)[1]; }
        }
    }

    /// <summary>The sender lists of a FilterSettings request ("UWLE=...", ...).</summary>
    [Serializable]
    public sealed class SenderLists
    {
        /// <summary>
        /// Each field holds the whole "NAME=entries," text with its prefix and trailing comma, so
        /// an empty list reads as "UBLE=".
        /// </summary>
        public string UWLE, UWLD, UBLE, UBLD;
    }

    /// <summary>The add-in started in an AppDomain of its own (as AddinHarness does), driven through <see cref="Run"/>.</summary>
    public sealed class AddinSession : IDisposable
    {
        /// <summary>
        /// The domain MailJobRun lives in; Dispose unloads it.
        /// </summary>
        private readonly AppDomain _domain;

        public AddinSession(string hostVersion = "16.0.0.0", string serverVersion = "5.0.0.4", string registryValues = null, string disabled = null)
        {
            _domain = AddinHarness.NewOutlookDomain();
            // CreateInstanceAndUnwrap returns a proxy because MailJobRun is a MarshalByRefObject,
            // so every call on Run executes in the new domain.
            Run = (MailJobRun)_domain.CreateInstanceAndUnwrap(typeof(MailJobRun).Assembly.FullName, typeof(MailJobRun).FullName);
            try
            {
                Run.Start(hostVersion, serverVersion, registryValues, disabled);
            }
            catch
            {
                // A failed start still stops whatever had started and unloads the domain before
                // the exception propagates.
                Dispose();
                throw;
            }
        }

        public MailJobRun Run { get; }

        public void Dispose()
        {
            try
            {
                // If Stop throws, the finally block still unloads the domain.
                Run.Stop();
            }
            finally
            {
                AppDomain.Unload(_domain);
            }
        }
    }

    /// <summary>
    /// The host's part without its window (AddinHost, the service stand-in, the profile below), on the calling thread,
    /// which pumps the add-in's messages while it waits. A hidden form is the explorer's window, so the add-in's
    /// dialogs have their owner; a timer notes every dialog that opens and closes all but the progress dialog.
    /// </summary>
    public sealed class MailJobRun : MarshalByRefObject
    {
        /// <summary>
        /// Owner of the primary Exchange mailbox; Start waits until the service enables the toolbar
        /// for this address.
        /// </summary>
        private const string Alice = "alice@contoso.test";

        /// <summary>
        /// Each line reads "key: value": store and folder lines open a scope, and a mail line
        /// starts a message that the following subject and unread lines describe. The tests depend
        /// on this content: the Inbox order, one read mail in Deleted Items, two mails in Junk
        /// E-mail, a delegate store, a pst store with a POP3 account, and public folders where only
        /// Sales is mail-enabled.
        /// </summary>
        private static readonly string[] ProfileLines =
        {
            "store: exchange", "owner: Alice Example <" + Alice + ">",
            "folder: Inbox",
            "mail: Bob Builder <bob@fabrikam.test>", "subject: Quarterly figures", "unread: no",
            "mail: Lucky Winner Desk <prize@prizes.example>", "subject: Prize", "unread: yes",
            "mail: Cheap Meds <pills@pharma.example>", "subject: Pills", "unread: yes",
            "folder: Deleted Items", "mail: Daily News <news@daily.example>", "subject: Old news", "unread: no",
            "folder: Junk E-mail", "mail: Watch Store <sales@watches.example>", "subject: Replica watches",
            "mail: Prince <prince@nowhere.example>", "subject: Business proposal",
            "store: delegate", "owner: Carol Delegate <carol@contoso.test>",
            "folder: Inbox", "mail: Dave Partner <dave@northwind.test>", "subject: Meeting",
            "store: pst Personal Folders", "account: pop3 alice.private@home.test",
            "folder: Inbox", "mail: Mum <mum@home.test>", "subject: Sunday lunch",
            "store: public Public Folders",
            "folder: Sales", "mailenabled: sales@contoso.test", "mail: Erin Customer <erin@customer.test>", "subject: Quotation",
            "folder: Sales/Quotes", "mail: Grace Buyer <grace@customer.test>", "subject: Quote accepted",
            "folder: Announcements", "mail: Frank Admin <frank@contoso.test>", "subject: Maintenance",
        };

        /// <summary>
        /// Class names of the dialogs, in the order they were first seen.
        /// </summary>
        private readonly List<string> _dialogs = new List<string>();
        /// <summary>
        /// Forms already recorded; the timer and the Idle handler both scan, and this set makes
        /// each form count only once.
        /// </summary>
        private readonly HashSet<Form> _seen = new HashSet<Form>();
        private Profile _profile;
        private ToolbarService _service;
        private AddinHost _host;
        private Form _window;
        private System.Windows.Forms.Timer _watcher;
        private global::Outlook.Inspector _inspector;
        /// <summary>
        /// How many FilterSettings requests WaitForSenderLists has consumed; it starts at the count
        /// after startup, so the requests sent during startup are skipped.
        /// </summary>
        private int _filterSettingsSeen;

        /// <summary>Starts with the registry's "Name=Value" values set first; waits until the service enabled the toolbar.</summary>
        public void Start(string hostVersion, string serverVersion, string registryValues, string disabled)
        {
            // Clears the add-in's registry key (false means no error if it is absent), so nothing
            // carries over from an earlier session.
            Registry.CurrentUser.DeleteSubKeyTree(AddinHost.RegistryPath, false);
            AddinHost.EnsureRegistryKey();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AddinHost.RegistryPath, true))
            {
                foreach (string value in (registryValues ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Each entry must contain '='; the name is the text before it and the value
                    // the text after it.
                    key.SetValue(value.Split('=')[0], value.Split('=')[1]);
                }
            }
            _profile = ProfileLoader.Parse(ProfileLines);
            foreach (Store store in _profile.Stores)
            {
                // Messages walks every folder below the IPM root, subfolders included.
                foreach (StoredMessage message in store.IpmRootFolder.Folders.SelectMany(Messages))
                {
                    // A fixed Message-ID, so the test can find it in what the service receives.
                    message.InternetMessageId = "<" + message.SenderAddress + ">";
                }
            }
            _service = AddinStart.StartService(_profile);
            // Set before the host starts, so the add-in sees this server version from its first
            // contact with the service.
            _service.ServerVersion = serverVersion;
            if (disabled != null)
            {
                _service.DisabledAddresses.Add(disabled);
            }
            // Reading Handle creates the window handle, which then serves as the explorer's window
            // and as owner of the add-in's dialogs.
            _window = new Form { ShowInTaskbar = false };
            _host = new AddinHost(_profile, hostVersion);
            _host.Explorer.WindowHandle = _window.Handle;
            // The timer scans the open forms every 50 ms; the Idle handler below runs the same
            // scan whenever the message queue empties.
            _watcher = new System.Windows.Forms.Timer { Interval = 50 };
            _watcher.Tick += (sender, e) => WatchDialogs();
            _watcher.Start();
            Application.Idle += Application_Idle;
            _host.Start();
            // Ready once the service reports ToolbarEnabled "1" for the owner's address and Block
            // is enabled, on the ribbon for a 16.x host and on the command bar otherwise.
            AddinStart.WaitFor(() => AddinStart.AddressValue(Alice, "ToolbarEnabled") == "1" && Enabled(hostVersion.StartsWith("16") ? "ribbon" : "bar", "Block"));
            _filterSettingsSeen = Requests(ToolbarCommandTypeEnum.FilterSettings).Length;
        }

        public void Stop()
        {
            // The Idle handler is removed first, so no scan runs while the host and window are
            // torn down.
            Application.Idle -= Application_Idle;
            if (_watcher != null)
            {
                _watcher.Dispose();
            }
            try
            {
                // The null checks cover a Start that failed part way.
                if (_host != null)
                {
                    _host.Stop();
                }
            }
            finally
            {
                // The service, the window and the process end still run if the host's Stop throws.
                if (_service != null)
                {
                    _service.Dispose();
                }
                if (_window != null)
                {
                    _window.Dispose();
                }
                AddinHost.EndProcess();
            }
        }

        /// <summary>Shows a folder: "Inbox", "Deleted Items" (the primary mailbox) or "Store name/Path".</summary>
        public void Show(string path)
        {
            // The 300 ms pump lets the add-in handle the folder switch before any control state is
            // read.
            _host.SwitchFolder(FindFolder(path));
            Pump(300);
        }

        /// <summary>Selects the mails of the shown folder with these subjects, in this order.</summary>
        public void Select(params string[] subjects)
        {
            // Single throws if a subject is missing from the current folder or appears there
            // twice.
            _host.Explorer.SetSelection(subjects.Select(subject => _host.Explorer.CurrentFolder.Messages.Single(message => message.Subject == subject)));
        }

        /// <summary>Opens an inspector on a mail of the shown folder, with the read ribbon.</summary>
        public void Open(string subject)
        {
            // The add-in's before-create event for the mail read ribbon is raised before the
            // inspector exists; the Closed handler clears _inspector, which is what InspectorOpen
            // reports.
            _host.Module.RaiseRibbonBeforeCreate("Microsoft.Outlook.Mail.Read");
            _inspector = new global::Outlook.Inspector(_host.Application, _host.Explorer.CurrentFolder.Messages.Single(message => message.Subject == subject));
            _inspector.Closed += (sender, e) => _inspector = null;
            _host.Application.CurrentInspector = _inspector;
        }

        public bool InspectorOpen
        {
            get { return _inspector != null; }
        }

        /// <summary>Clicks a control: of the explorer "ribbon" (menus too), the "read" ribbon, the command "bar" (popups too) or the "context" menus.</summary>
        public void Click(string place, string caption)
        {
            // First throws when no control has this caption; when a caption repeats, the first
            // match wins.
            Component control = Controls(place).First(each => Caption(each) == caption);
            // Any control that is not a ribbon button is cast to a command bar button.
            if (control is ADXRibbonButton)
            {
                ((ADXRibbonButton)control).RaiseOnClick();
            }
            else
            {
                ((ADXCommandBarButton)control).RaiseClick();
            }
        }

        public bool Enabled(string place, string caption)
        {
            Component control = Controls(place).First(each => Caption(each) == caption);
            // Ribbon components and command bar controls each have their own Enabled property.
            return control is ADXRibbonComponent ? ((ADXRibbonComponent)control).Enabled : ((ADXCommandBarControl)control).Enabled;
        }

        /// <summary>The subjects of a folder's mails, "(unread)" after the unread ones.</summary>
        public string[] Mails(string path)
        {
            // Subjects come in folder order, for example "Prize (unread)".
            return FindFolder(path).Messages.Select(message => message.Subject + (message.UnRead ? " (unread)" : string.Empty)).ToArray();
        }

        public string[] EntryIDs(string path)
        {
            return FindFolder(path).Messages.Select(message => message.EntryID).ToArray();
        }

        /// <summary>Puts a mail in a store's Outbox and submits it; it goes when Send/Receive runs the transport.</summary>
        public void Submit(string storeName, string subject)
        {
            // Single throws unless exactly one store has this name.
            Store store = _profile.Stores.Single(each => each.Name == storeName);
            StoredMessage message = store.GetDefaultFolder(DefaultFolder.Outbox).Add(new StoredMessage { Subject = subject });
            message.Recipients.Add("mum@home.test");
            message.Send();
        }

        public string RegistryValue(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AddinHost.RegistryPath))
            {
                // The as cast gives null for a missing value or one not stored as a string.
                return key.GetValue(name) as string;
            }
        }

        public Request[] Requests(ToolbarCommandTypeEnum type)
        {
            // Copies into Request objects, which cross the domain boundary by value and do not
            // change as the service records more requests.
            return _service.Requests.Where(request => request.CommandType == type)
                .Select(request => new Request { DataLines = request.DataLines.ToArray(), Subjects = request.Subjects.ToArray() }).ToArray();
        }

        /// <summary>Waits for the first request of the type, then for the add-in to end its run.</summary>
        public Request WaitFor(ToolbarCommandTypeEnum type)
        {
            // The run counts as over once no ApplyMailActionsForm is open; the first request of
            // the type in the session is returned, so a second call returns the same request.
            AddinStart.WaitFor(() => Requests(type).Length != 0 && !Application.OpenForms.OfType<Form>().Any(form => form.GetType().Name == "ApplyMailActionsForm"));
            return Requests(type)[0];
        }

        /// <summary>Waits for the next FilterSettings request and gives its sender lists.</summary>
        public SenderLists WaitForSenderLists()
        {
            AddinStart.WaitFor(() => Requests(ToolbarCommandTypeEnum.FilterSettings).Length > _filterSettingsSeen);
            // Consumes the next unseen request, so successive calls see successive list changes.
            Request request = Requests(ToolbarCommandTypeEnum.FilterSettings)[_filterSettingsSeen++];
            // Cuts each line up to and including its first "::" and picks the line starting with
            // "NAME=": "{...}::UBLD=a,b," gives "UBLD=a,b,"; Single throws unless exactly one line
            // matches.
            Func<string, string> list = name => request.DataLines.Select(line => line.Substring(line.IndexOf("::", StringComparison.Ordinal) + 2)).Single(line => line.StartsWith(name + "=", StringComparison.Ordinal));
            return new SenderLists { UWLE = list("UWLE"), UWLD = list("UWLD"), UBLE = list("UBLE"), UBLD = list("UBLD") };
        }

        /// <summary>Waits until a dialog of the type (its class name) opened and was closed again.</summary>
        public void WaitForDialog(string typeName)
        {
            // Both conditions must hold: the dialog was seen at some point and no form of that
            // type is still open; the pump then lets the add-in carry on after the dialog.
            AddinStart.WaitFor(() => _dialogs.Contains(typeName) && !Application.OpenForms.OfType<Form>().Any(form => form.GetType().Name == typeName));
            Pump(300);
        }

        /// <summary>The class names of the dialogs that opened, in order.</summary>
        public string[] Dialogs()
        {
            return _dialogs.ToArray();
        }

        public void Pump(int milliseconds)
        {
            // Keeps dispatching messages on this thread with 10 ms sleeps, so the add-in and its
            // dialogs run while the test waits; 0 ms dispatches nothing.
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        private void Application_Idle(object sender, EventArgs e)
        {
            WatchDialogs();
        }

        private void WatchDialogs()
        {
            // Works on a snapshot, because closing forms changes OpenForms.
            foreach (Form form in Application.OpenForms.OfType<Form>().ToArray())
            {
                // The hidden explorer window is never recorded or closed.
                if (form == _window || !_seen.Add(form))
                {
                    continue;
                }
                _dialogs.Add(form.GetType().Name);
                if (form.GetType().Name != "ApplyMailActionsForm")
                {
                    // Every dialog except the progress dialog is closed through BeginInvoke, so
                    // the close runs later from the form's own message loop instead of inside this
                    // scan.
                    form.BeginInvoke(new MethodInvoker(form.Close));
                }
            }
        }

        private IEnumerable<Component> Controls(string place)
        {
            IEnumerable<object> components = _host.Module.GetContainer().Components.Cast<object>();
            switch (place)
            {
                case "ribbon":
                case "read":
                    // "ribbon" picks the explorer ribbon and "read" the mail read ribbon; a tab
                    // matches when its Ribbons flags include that ribbon.
                    ADXRibbons ribbon = place == "ribbon" ? ADXRibbons.msrOutlookExplorer : ADXRibbons.msrOutlookMailRead;
                    IEnumerable<ADXRibbonComponent> controls = components.OfType<ADXRibbonTab>().Where(tab => (tab.Ribbons & ribbon) != 0)
                        .SelectMany(tab => tab.Controls.OfType<ADXRibbonGroup>()).SelectMany(group => group.Controls);
                    // Returns the group controls plus the controls of any menus among them, one
                    // level deep.
                    return controls.Concat(controls.OfType<ADXRibbonMenu>().SelectMany(menu => menu.Controls));
                case "bar":
                    IEnumerable<ADXCommandBarControl> bar = components.OfType<ADXOlExplorerCommandBar>().SelectMany(each => each.Controls);
                    // Returns the command bar controls plus those of their popups, one level deep.
                    return bar.Concat(bar.OfType<ADXCommandBarPopup>().SelectMany(popup => popup.Controls));
                default:
                    // Ribbon UI: the ribbon context menu's menu; before: the classic context menu's popup.
                    IEnumerable<Component> ribbonMenu = components.OfType<ADXRibbonContextMenu>().SelectMany(menu => menu.Controls).OfType<ADXRibbonMenu>().SelectMany(menu => menu.Controls);
                    IEnumerable<Component> classicMenu = components.OfType<ADXContextMenu>().SelectMany(menu => menu.Controls).OfType<ADXCommandBarPopup>().SelectMany(popup => popup.Controls);
                    // Both menus are collected, and RibbonUI decides which one is searched.
                    return _host.RibbonUI ? ribbonMenu : classicMenu;
            }
        }

        private static string Caption(Component control)
        {
            // Ribbon components and command bar controls each have their own Caption property.
            return control is ADXRibbonComponent ? ((ADXRibbonComponent)control).Caption : ((ADXCommandBarControl)control).Caption;
        }

        private Folder FindFolder(string path)
        {
            // A first segment that names a store starts the walk there; otherwise the whole path
            // starts at the default store's IPM root. So "Inbox" is the primary Inbox, and "Public
            // Folders/Sales/Quotes" walks Sales and then Quotes.
            string[] names = path.Split('/');
            Store store = _profile.Stores.FirstOrDefault(each => each.Name == names[0]);
            Folder folder = store != null ? store.IpmRootFolder : _profile.DefaultStore.IpmRootFolder;
            foreach (string name in names.Skip(store != null ? 1 : 0))
            {
                folder = folder.FindFolder(name);
            }
            return folder;
        }

        private static IEnumerable<StoredMessage> Messages(Folder folder)
        {
            // A folder's own messages come first, then those of its subfolders, recursively and
            // depth first.
            return folder.Messages.Concat(folder.Folders.SelectMany(Messages));
        }
    }
}
