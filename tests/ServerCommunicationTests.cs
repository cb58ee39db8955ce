using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Win32;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Interop.Win32;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
using PellaLor.Common.Windows.Controls;
using PellaLor.Enterprise.Toolbar.Outlook.Mailbox.Redemption;
using PellaLor.Exchange.Platform.Exchange.Client.Redemption;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4;
using PellaLor.Exchange.Toolbar.Outlook.Mailbox.Redemption;
using PellaLor.Exchange.Toolbar.Outlook.UI;
using Stubs.Host;
using Stubs.Mail;
using Xunit;

#pragma warning disable 618 // the obsolete body form is what these mails still use

namespace PellaLor.Exchange.Toolbar.Outlook.Tests
{
    // Configuration by mail, periodic synchronisation, Synchronize now and the logo, and the
    // rules of the configuration mails they rest on.
    [Collection(AddinHostCollection.Name)]
    public class ServerCommunicationTests
    {
        /// <summary>
        /// Shared with ServerSession, so the scenarios and the session use one mailbox address.
        /// </summary>
        private const string ADDRESS = ServerSession.ADDRESS;
        /// <summary>
        /// Filter settings lines take the form "&lt;this GUID&gt;::KEY=value".
        /// </summary>
        private const string SENDER_FILTER = "{4881eb23-2c55-44f8-ae1d-40bfe93693e1}";

        [Fact]
        public void WithTheServiceAnsweringByMailTheRequestsAndAnswersGoByMail()
        {
            // nameof keeps the name in step with the reflection lookup in ServerSession.Start.
            string[] seen = ServerSession.Run(nameof(MailChannel), new SessionOptions
            {
                Disabled = true,
                Settings = { SENDER_FILTER + "::UWLE=friend@fabrikam.test", "toolbarclientsynctypechangeallowed=0", "toolbarclientsynctype=3" }
            });

            // The first round goes over http and is answered DisableToolbar, with
            // SettingsVersionUsed=4. Once the service answers only by mail, the next two rounds go
            // by mail and the Inbox is back to its one original mail each time.
            Assert.Equal(new[]
            {
                "http FilterSettings DisableToolbar", "ToolbarEnabled=0 SettingsVersionUsed=4",
                "mail CheckEnabled configuration", "ToolbarEnabled=1 SettingsVersionUsed=2 SynchronizationType=3 UWLE=friend@fabrikam.test, Inbox: Offer",
                "mail CheckEnabled configuration", "Inbox: Offer"
            }, seen);
        }

        // Disabled at first, over the web proxy; then the service answers by mail only and enables the address.
        private static IEnumerable<string> MailChannel(ServerSession session)
        {
            session.WaitFor(() => session.Value("ToolbarEnabled") == "0", "disabled at start");
            yield return session.LastRequest();
            yield return "ToolbarEnabled=0 SettingsVersionUsed=" + session.Value("SettingsVersionUsed");

            // From here the service answers only by mail, and the address is enabled; the forced
            // round makes the add-in ask at once instead of waiting for its interval.
            session.Service.MailOnly = true;
            session.Service.SetEnabled(ADDRESS, true);
            session.Host.Module.PerformSettingsSynchronization();
            // The Inbox showing only the original mail means the configuration mail was taken and
            // deleted, not just received.
            session.WaitFor(() => session.Value("ToolbarEnabled") == "1" && session.Inbox() == "Inbox: Offer", "enabled by the mail");
            yield return session.LastRequest();
            // The settings the add-in stored for the address are read back to show that the mail's
            // filter line reached them.
            ParsedToolbarCommand stored = AddinConfiguration.GetParsedToolbarCommand(ADDRESS);
            yield return "ToolbarEnabled=1 SettingsVersionUsed=" + session.Value("SettingsVersionUsed") + " SynchronizationType=" + session.TopValue("SynchronizationType")
                + " UWLE=" + stored.GetFilterSettings(new Guid(SENDER_FILTER))["UWLE"] + " " + session.Inbox();

            // Later requests go by mail as the stored SettingsVersionUsed says.
            session.Host.Module.PerformSettingsSynchronization();
            // Three requests: the startup one over http, the mail round above, and this one.
            session.WaitFor(() => session.Service.Requests.Count == 3 && session.Inbox() == "Inbox: Offer", "the second round");
            yield return session.LastRequest();
            yield return session.Inbox();
        }

        [Fact]
        public void ThePeriodicRoundDisablesAndEnablesWhatTheServiceDecides()
        {
            // A one-second synchronization delay lets the add-in's own periodic rounds pick up
            // each change without a forced synchronization.
            string[] seen = ServerSession.Run(nameof(PeriodicRounds), new SessionOptions { SynchronizationDelaySeconds = 1 });

            // The service's decision is seen both in the stored ToolbarEnabled value and in the
            // Block button's enabled state.
            Assert.Equal(new[] { "http CheckEnabled DisableToolbar", "Block enabled: False", "http CheckEnabled configuration", "Block enabled: True" }, seen);
        }

        private static IEnumerable<string> PeriodicRounds(ServerSession session)
        {
            session.WaitFor(() => session.Value("ToolbarEnabled") == "1", "enabled at start");
            session.Service.SetEnabled(ADDRESS, false);
            // Both conditions are waited on, since the registry value and the ribbon may change at
            // different times.
            session.WaitFor(() => session.Value("ToolbarEnabled") == "0" && !session.Button("Block").Enabled, "disabled by a round");
            yield return session.LastRequest();
            yield return "Block enabled: " + session.Button("Block").Enabled;
            session.Service.SetEnabled(ADDRESS, true);
            session.WaitFor(() => session.Value("ToolbarEnabled") == "1" && session.Button("Block").Enabled, "enabled by a round");
            yield return session.LastRequest();
            yield return "Block enabled: " + session.Button("Block").Enabled;
        }

        [Fact]
        public void SynchronizeNowAsksTheTypedAdministrationModuleAddressAndRefusesAnInvalidOne()
        {
            string[] seen = ServerSession.Run(nameof(SynchronizeNow), new SessionOptions());

            // The malformed address gives no busy form and leaves the request count at the single
            // startup request. A typed address sends the request there and is stored as
            // WebProxyUrl. An empty box clears WebProxyUrl and the request goes to the server
            // address.
            Assert.Equal(new[]
            {
                "no BusyForm, WebProxyUrl=, requests: 1",
                "BusyForm shown, WebProxyUrl=http://OTHER:5000/Toolbar.axd, ForcedSynchronization=, CheckEnabled at http://OTHER:5000/Toolbar.axd",
                "BusyForm shown, WebProxyUrl=, ForcedSynchronization=, CheckEnabled at http://SERVER:5000/Toolbar.axd"
            }, seen);
        }

        // Each click on a Settings page of its own, as the Configuration dialog opened again.
        private static IEnumerable<string> SynchronizeNow(ServerSession session)
        {
            session.WaitFor(() => session.Value("ToolbarEnabled") == "1", "enabled at start");
            // The colon is missing after "http".
            string refused = session.ClickSynchronizeNow("http//no address");
            yield return refused + ", WebProxyUrl=" + session.Value("WebProxyUrl") + ", requests: " + session.Service.Requests.Count;
            // First a full address on the second loopback address with the service's port, then an
            // empty box.
            foreach (string typed in new[] { "http://" + session.OtherAddress + ":" + ToolbarService.Port + "/", "" })
            {
                string busy = session.ClickSynchronizeNow(typed);
                ServiceRequest request = session.Service.Requests.Last();
                // Anonymous replaces the random loopback addresses so the expected strings stay
                // the same on every run.
                yield return session.Anonymous(busy + ", WebProxyUrl=" + session.Value("WebProxyUrl") + ", ForcedSynchronization=" + session.Value("ForcedSynchronization")
                    + ", " + request.CommandType + " at " + request.Url);
            }
        }

        [Fact]
        public void TheServicesLogoIsShownAtOutlook12AndItsClickOpensTheBrowserOnItsSite()
        {
            // A unique folder holds the fake browser and the redirected registry; both are removed
            // in finally.
            string folder = Path.Combine(Path.GetTempPath(), "browser-" + Guid.NewGuid().ToString("N"));
            string browser = Path.Combine(folder, "browser.exe");
            Directory.CreateDirectory(folder);
            // The "browser" is a shell script that writes its arguments to opened.txt; chmod makes
            // it runnable.
            File.WriteAllText(browser, "#!/bin/sh\necho \"$@\" > \"" + Path.Combine(folder, "opened.txt") + "\"\n");
            Process.Start("chmod", "+x \"" + browser + "\"").WaitForExit();
            byte[] logo;
            // A blank 60×16 bitmap in BMP form is the logo the service hands out, as base64 in its
            // toolbarimg setting.
            using (var bitmap = new Bitmap(60, 16))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Bmp);
                logo = stream.ToArray();
            }
            // Under Mono HKCR is in the machine's registry folder: one of the test's own.
            string machineRegistry = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
            // Redirected into the temporary folder, so the test's registry changes go away with
            // Directory.Delete.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(folder, "registry"));
            try
            {
                string[] seen = ServerSession.Run(nameof(Logo), new SessionOptions
                {
                    HostVersion = "12.0.0.0",
                    Browser = browser,
                    Settings = { "toolbarimg=" + Convert.ToBase64String(logo), "toolbarimgurl=http://www.example.test:8080/welcome/page.html" }
                });

                // Only the scheme, host and port of the image URL are opened; the path
                // /welcome/page.html is not part of what the browser got.
                Assert.Equal(new[] { "MainLogo.bmp shown: True, the service's image: True", "browser opened: http://www.example.test:8080" }, seen);
            }
            finally
            {
                // Restored even when the session fails, so later tests see the machine's registry
                // again.
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", machineRegistry);
                Directory.Delete(folder, true);
            }
        }

        private static IEnumerable<string> Logo(ServerSession session)
        {
            // The picture box and its command bar wrapper are private fields of AddinModule,
            // reached by reflection.
            var picture = (PictureBox)typeof(AddinModule).GetField("_picMainLogo", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(session.Host.Module);
            var wrapper = (ADXCommandBarAdvancedControl)typeof(AddinModule).GetField("_adxCmdBarMainLogoWrapper", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(session.Host.Module);
            string saved = Path.Combine(AddinConfiguration.ConfigurationPath, "MainLogo.bmp");
            // Start deleted MainLogo.bmp first, so this match means the add-in wrote the service's
            // logo in this session.
            session.WaitFor(() => picture.ImageLocation == saved, "the service's logo");
            // Settings[0] is the toolbarimg line, because the test lists it first in its options.
            yield return "MainLogo.bmp shown: " + (wrapper.Visible && picture.Visible) + ", the service's image: "
                + (Convert.ToBase64String(File.ReadAllBytes(saved)) == session.Service.Settings[0].Substring("toolbarimg=".Length));

            // Calling the protected OnClick raises the Click event as a user's click would.
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(picture, new object[] { EventArgs.Empty });
            string opened = Path.Combine(Path.GetDirectoryName(session.Options.Browser), "opened.txt");
            // The file must also be non-empty, since the script may have created it before
            // writing.
            session.WaitFor(() => File.Exists(opened) && File.ReadAllText(opened).Length != 0, "the browser");
            yield return "browser opened: " + File.ReadAllText(opened).Trim();
        }

        // The mail rules, on RedemptionEventHandler as the add-in starts it on its Inbox, and the handler in the
        // format the settings manager gets.

        [Fact]
        public void AnAttachmentFormMailIsTakenAndDeleted()
        {
            // An attachment-form message carries the direction, command type, client type, the
            // number 1, the address list and the data lines; each data line ends in CRLF.
            byte[] message = UserOutlookToolbarConfigurationMailHandler.FormatConfigurationForTransfer_WithAttachment(ToolbarCommandDirectionEnum.ServerToToolbar,
                ToolbarCommandTypeEnum.FilterSettings, ToolbarClientTypeEnum.Server, 1, new List<string> { ADDRESS }, new List<string> { SENDER_FILTER + "::UWLE=friend@fabrikam.test\r\n" });
            // Split into the subject, body and attachment bytes that the mail is made of.
            UserOutlookToolbarConfigurationMailHandler.CreateToolbarFilterConfigurationChangedMail_WithAttachment(message, out string subject, out string body, out byte[] attachment);

            List<string> seen = Deliver(Mail(subject, body, "Config.dat", attachment));

            // The handler passed on the attachment form with the command, the address and the
            // filter setting, and the Inbox keeps only its original mail.
            Assert.Equal(new[] { "AttachmentOnly FilterSettings alice@contoso.test UWLE=friend@fabrikam.test", "Inbox: Offer" }, seen);
        }

        [Fact]
        public void ABodyFormMailIsTakenAndDeleted()
        {
            string data = UserOutlookToolbarConfigurationMailHandler.FormatConfigurationForTransfer_WithBody(ToolbarCommandDirectionEnum.ServerToToolbar,
                ToolbarCommandTypeEnum.FilterSettings, ToolbarClientTypeEnum.Server, 1, SENDER_FILTER + "::UWLE=friend@fabrikam.test\r\n");
            UserOutlookToolbarConfigurationMailHandler.CreateToolbarFilterConfigurationChangedMail_WithBody(data, out string subject, out string body);

            List<string> seen = Deliver(Mail(subject, body, null, null));

            // The body form carries no address list, so none is reported.
            Assert.Equal(new[] { "BodyOnly FilterSettings UWLE=friend@fabrikam.test", "Inbox: Offer" }, seen);
        }

        [Fact]
        public void AForeignMailIsLeftAlone()
        {
            // The subject is the generated one, but the attachment holds no formatted message and
            // the body is not the generated one.
            UserOutlookToolbarConfigurationMailHandler.CreateToolbarFilterConfigurationChangedMail_WithAttachment(new byte[20], out string subject, out _, out byte[] attachment);

            List<string> seen = Deliver(Mail(subject, "What is this configuration mail?", "Config.dat", attachment), Mail("Lunch", "At noon?", null, null));

            // Only the Inbox line: the handler passed nothing on, and both mails stay in the
            // Inbox.
            Assert.Equal(new[] { "Inbox: Offer, SEM Toolbar configuration, Lunch" }, seen);
        }

        [Fact]
        public void ADisableToolbarCommandNeedsNoDataLinesAnotherCommandDoes()
        {
            var seen = new List<string>();
            // Each command type is sent with a single empty data line.
            foreach (ToolbarCommandTypeEnum type in new[] { ToolbarCommandTypeEnum.DisableToolbar, ToolbarCommandTypeEnum.FilterSettings })
            {
                byte[] message = UserOutlookToolbarConfigurationMailHandler.FormatConfigurationForTransfer_WithAttachment(ToolbarCommandDirectionEnum.ServerToToolbar,
                    type, ToolbarClientTypeEnum.Server, 1, new List<string> { ADDRESS }, new List<string> { string.Empty });
                UserOutlookToolbarConfigurationMailHandler.CreateToolbarFilterConfigurationChangedMail_WithAttachment(message, out string subject, out string body, out byte[] attachment);
                seen.AddRange(Deliver(Mail(subject, body, "Config.dat", attachment)));
            }

            // DisableToolbar is read with no data; FilterSettings with an empty line is not read.
            // Both mails are still removed from the Inbox.
            Assert.Equal(new[] { "AttachmentOnly DisableToolbar alice@contoso.test", "Inbox: Offer", "AttachmentOnly not read", "Inbox: Offer" }, seen);
        }

        private static StoredMessage Mail(string subject, string body, string attachmentName, byte[] attachment)
        {
            // Every mail comes from the session's address.
            var mail = new StoredMessage { Subject = subject, Body = body, SenderName = "Alice", SenderSmtpAddress = ADDRESS };
            // A null name means a mail with no attachment.
            if (attachmentName != null)
            {
                mail.Attachments.Add(new Stubs.Mail.Attachment(attachmentName, attachment));
            }
            return mail;
        }

        // The mails arrive in the Inbox the handler watches; what the handler passed on, read as the settings manager
        // reads it, then the Inbox's subjects.
        private static List<string> Deliver(params StoredMessage[] mails)
        {
            // Set only when unset, so the handler's tracing has a source.
            if (TraceManager.TraceSource == null)
            {
                TraceManager.TraceSource = new TraceSource("ServerCommunicationTests");
            }
            // A new profile with a unique name on each call; its Inbox starts with one mail whose
            // subject is Offer.
            Profile profile = ProfileLoader.Parse(new[]
            {
                "profile: rules-" + Guid.NewGuid().ToString("N"), "store: exchange", "owner: Alice <" + ADDRESS + ">", "folder: Inbox", "mail: Spammer <spam@example.test>", "subject: Offer"
            });
            RDOSession rdo = RedemptionLoader.new_RDOSession();
            rdo.Logon(profile.Name);
            var seen = new List<string>();
            // The caller's context is kept and put back in finally.
            SynchronizationContext context = SynchronizationContext.Current;
            // As on the add-in's thread: the store's event comes posted through its message loop.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            try
            {
                // The handler watches the first store of the session; disposing it at the end of
                // using stops the listening.
                using (var handler = new RedemptionEventHandler(null, new WrappedRDOSession(new ComWrapper<RDOSession>(rdo)), new WrappedRDOStore(new ComWrapper<RDOStore>(rdo.Stores.Item(1)))))
                {
                    // The store argument is not needed; each event becomes one line of Read's
                    // format.
                    handler.OnToolbarCommandMessageReceived += (version, body, data, store) => seen.Add(Read(version, body, data));
                    // The handler is enabled before it starts listening, and the start must
                    // succeed.
                    handler.Enabled = true;
                    Assert.True(handler.BeginListening());
                    Folder inbox = profile.DefaultStore.GetDefaultFolder(DefaultFolder.Inbox);
                    foreach (StoredMessage mail in mails)
                    {
                        inbox.Add(mail);
                    }
                    // Pumping the posted store events lets the handler process all delivered mails
                    // before the Inbox is read.
                    Application.DoEvents();
                    seen.Add("Inbox: " + string.Join(", ", inbox.Messages.Select(message => message.Subject)));
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
            return seen;
        }

        /// <summary>
        /// Parses the handler's data as the settings manager does: attachment bytes when present,
        /// otherwise the body. Example: "AttachmentOnly FilterSettings &lt;address&gt;
        /// UWLE=&lt;value&gt;", which gives the version, the command type, the first address if
        /// any, then each Key=Value of each filter of the first command.
        /// </summary>
        private static string Read(ToolbarSettingsVersionTypeEnum version, string body, byte[] data)
        {
            List<string> addresses = new List<string>();
            List<ParsedToolbarCommand> commands;
            bool read;
            if (data != null)
            {
                read = UserOutlookToolbarConfigurationMailHandler.ParseConfigurationMailToolbar_WithAttachment(data, out addresses, out commands);
            }
            else
            {
                // The body form gives a single command and no address list, so addresses stays
                // empty.
                read = UserOutlookToolbarConfigurationMailHandler.ParseConfigurationMailToolbar_WithBody(body, out ParsedToolbarCommand command);
                commands = new List<ParsedToolbarCommand> { command };
            }
            if (!read)
            {
                // A failed parse reports only the version and "not read".
                return version + " not read";
            }
            ParsedToolbarCommand first = commands[0];
            string text = version + " " + first.ToolbarCommandType + (addresses.Count != 0 ? " " + addresses[0] : string.Empty);
            foreach (Guid guid in first.FilterGuids)
            {
                text += string.Concat(first.GetFilterSettings(guid).Select(setting => " " + setting.Key + "=" + setting.Value));
            }
            return text;
        }
    }

    /// <summary>How a ServerSession starts.</summary>
    [Serializable]
    public sealed class SessionOptions
    {
        /// <summary>
        /// The host version used unless a test asks for another.
        /// </summary>
        public string HostVersion = "16.0.0.0";
        /// <summary>The service answers the address with DisableToolbar from the start.</summary>
        public bool Disabled;
        /// <summary>The service's extra settings (ToolbarService.Settings).</summary>
        public List<string> Settings = new List<string>();
        /// <summary>The add-in's SynchronizationDelaySeconds; null: its own interval.</summary>
        public int? SynchronizationDelaySeconds;
        /// <summary>The default browser (HKCR\HTTP\shell\open\command) the host sets.</summary>
        public string Browser;
    }

    /// <summary>
    /// The add-in started as stubs/Host starts it, in an AppDomain of its own (as AddinHarness does), with the service
    /// stand-in on a free loopback address and a second one (OtherAddress); a scenario of ServerCommunicationTests then
    /// runs on the add-in's thread and reports what it saw.
    /// </summary>
    public sealed class ServerSession : MarshalByRefObject
    {
        public const string ADDRESS = "alice@contoso.test";
        /// <summary>
        /// How long WaitFor polls before it gives up.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        public SessionOptions Options;
        public AddinHost Host;
        public ToolbarService Service;
        public Profile Profile;
        public string ServerAddress;
        public string OtherAddress;

        /// <summary>
        /// Runs Start inside the add-in's AppDomain and returns the scenario's strings to the
        /// caller.
        /// </summary>
        public static string[] Run(string scenario, SessionOptions options)
        {
            return AddinHarness.InOutlookDomain<ServerSession, string[]>(session => session.Start(scenario, options));
        }

        public string[] Start(string scenario, SessionOptions options)
        {
            Options = options;
            // The add-in's registry key is removed, if present, and created again, so that no
            // state from an earlier session remains.
            Registry.CurrentUser.DeleteSubKeyTree(AddinHost.RegistryPath, false);
            AddinHost.EnsureRegistryKey();
            HostSettings.SetSynchronizationDelay(options.SynchronizationDelaySeconds);
            if (options.Browser != null)
            {
                HostSettings.SetDefaultBrowser(options.Browser);
            }
            // The first-time Send/Receive notice (a modal box) is not what these tests are about.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AddinHost.RegistryPath, true))
            {
                // Without this value, the modal notice would block the add-in's thread.
                key.SetValue("FirstTimeStartup", "False");
            }
            string logo = Path.Combine(AddinConfiguration.ConfigurationPath, "MainLogo.bmp");
            // Deleted so that the logo scenario can only see a file written in this session.
            File.Delete(logo);
            Profile = ProfileLoader.Parse(new[] { "store: exchange", "owner: Alice <" + ADDRESS + ">", "folder: Inbox", "mail: Spammer <spam@example.test>", "subject: Offer" });
            // The service must start before the host, because it sets the profile's server name
            // that the add-in connects to.
            StartService();
            Host = new AddinHost(Profile, options.HostVersion);
            try
            {
                Host.Start();
                MethodInfo method = typeof(ServerCommunicationTests).GetMethod(scenario, BindingFlags.Static | BindingFlags.NonPublic);
                // The scenario is a lazy iterator; ToArray runs it through while the host is still
                // up, before finally stops it.
                return ((IEnumerable<string>)method.Invoke(null, new object[] { this })).ToArray();
            }
            catch (TargetInvocationException ex)
            {
                // The inner exception's full text is carried back in a plain Exception.
                throw new Exception(ex.InnerException.ToString());
            }
            finally
            {
                // Teardown order: the host stops, the service is disposed, the host process ends,
                // and the logo file is removed.
                Host.Stop();
                Service.Dispose();
                AddinHost.EndProcess();
                File.Delete(logo);
            }
        }

        private void StartService()
        {
            var random = new Random();
            for (int attempt = 0; ; attempt++)
            {
                ServerAddress = "127.0.0." + random.Next(2, 255);
                OtherAddress = "127.0.0." + random.Next(2, 255);
                Profile.DefaultStore.ServerName = ServerAddress;
                Service = new ToolbarService(Profile, ServerAddress, TextWriter.Null);
                Service.ListenAddresses.Add(OtherAddress);
                // The option settings are copied into each new service, since a failed attempt
                // disposes the service.
                Options.Settings.ForEach(Service.Settings.Add);
                if (Options.Disabled)
                {
                    Service.DisabledAddresses.Add(ADDRESS);
                }
                try
                {
                    // Drawing the same address twice counts as a failed attempt.
                    if (OtherAddress == ServerAddress)
                    {
                        throw new InvalidOperationException();
                    }
                    Service.Start();
                    return;
                }
                catch (Exception) when (attempt < 20)
                {
                    Service.Dispose();
                }
            }
        }

        /// <summary>
        /// Polls the condition on the calling thread, pumping its messages between 10 ms sleeps so
        /// the add-in keeps working. After 10 seconds it throws a TimeoutException naming what was
        /// awaited.
        /// </summary>
        public void WaitFor(Func<bool> condition, string what)
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (!condition())
            {
                if (waited.Elapsed > Timeout)
                {
                    throw new TimeoutException("Waited in vain for " + what);
                }
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>The last request the service handled: how it came, its type and the service's answer.</summary>
        public string LastRequest()
        {
            // Throws when the service has handled no request yet.
            ServiceRequest request = Service.Requests.Last();
            return request.Via + " " + request.CommandType + " " + request.Answer;
        }

        public string Inbox()
        {
            // Subjects in the Inbox's order, comma-separated.
            return "Inbox: " + string.Join(", ", Profile.DefaultStore.GetDefaultFolder(DefaultFolder.Inbox).Messages.Select(message => message.Subject));
        }

        /// <summary>The loopback addresses named as SERVER and OTHER.</summary>
        public string Anonymous(string text)
        {
            return text.Replace(ServerAddress, "SERVER").Replace(OtherAddress, "OTHER");
        }

        /// <summary>A value of the add-in's key.</summary>
        public string TopValue(string name)
        {
            // Returns null when the value is missing or not a string.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AddinHost.RegistryPath))
            {
                return key.GetValue(name) as string;
            }
        }

        /// <summary>A value under the MailboxStoreNN\SmtpAddressNN key of the address.</summary>
        public string Value(string name)
        {
            return AddinStart.AddressValue(ADDRESS, name);
        }

        /// <summary>A control of the main (explorer) ribbon by its caption.</summary>
        public ADXRibbonComponent Button(string caption)
        {
            return AddinStart.Button(Host, caption);
        }

        /// <summary>
        /// Types the address into the Settings page's Administration Module box and clicks Synchronize now: "BusyForm
        /// shown" once the round ran with the busy form up, or the exception's type when the click was refused.
        /// </summary>
        public string ClickSynchronizeNow(string typed)
        {
            // Each call builds a new Settings page in its own form, so no state is carried over
            // from a previous click.
            using (var form = new Form())
            using (var page = new UCSettings())
            using (var timer = new System.Windows.Forms.Timer { Interval = 20 })
            {
                form.Controls.Add(page);
                form.Show();
                AddinHarness.Field<TextBox>(page, "_txtExchangeConfigurationSynchronizationAdministrationModuleAddress").Text = typed;
                bool busy = false;
                // The WinForms timer ticks only while messages are pumped, so busy records whether
                // a BusyForm was visible at any tick during the click.
                timer.Tick += (sender, e) => busy |= Application.OpenForms.OfType<BusyForm>().Any(open => open.Visible);
                timer.Start();
                try
                {
                    AddinHarness.Field<Button>(page, "_btnSynchronizeNow").PerformClick();
                }
                catch (Exception ex)
                {
                    // A click that throws reports the exception's type; the malformed address in
                    // SynchronizeNow is refused without one and returns "no BusyForm".
                    return ex.GetType().Name;
                }
                return busy ? "BusyForm shown" : "no BusyForm";
            }
        }
    }
}
