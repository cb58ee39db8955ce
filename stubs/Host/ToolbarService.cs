// Stand-in for the product's Exchange-side toolbar service (no Exchange server here), run by the start (stubs/Host):
// it answers the add-in's web-proxy posts on http://<ServerName>:5000/Toolbar.axd and takes the system mails the
// add-in sends to its own mailbox (they are not delivered), decodes both with the project's own
// UserOutlookToolbarConfigurationMailHandler, and answers with the project's own classes: the address's full
// configuration (system settings, the sender and language lists it keeps per address, statistics counted from the
// actions it received, and the extra settings it is given), or DisableToolbar for an address it is told to disable
// (also while it runs, SetEnabled). Block/Unblock are recorded and counted; EmptyPellaLorFolder empties the user's
// Junk E-mail folder. With MailOnly its web proxy refuses the posts and it answers only the system mails, by a reply
// mail in the user's Inbox. Each request it handled is printed and kept in Requests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using PellaLor.Common;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
using PellaLor.Common.Policy.Filter.Language;
using PellaLor.Common.Policy.Filter.Sender;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4;
using Stubs.Mail;

namespace Stubs.Host {
    public sealed class ToolbarService : IDisposable {
        public const int Port = 5000;
        /// <summary>The version the service reports (toolbarserverversion); Empty SPAM folder needs 5.0.0.4 or later.</summary>
        public string ServerVersion { get; set; } = "5.0.0.4";
        private const string SystemSettings = "e000835d-eefb-41e2-afea-d77c7795c78d";
        private static readonly Guid SystemSettingsGuid = new Guid(SystemSettings);
        private static readonly int[] SupportedLanguages = { 1030, 1031, 1036, 1043, 2057, 3082 };

        private readonly object _sync = new object();
        private readonly Profile _profile;
        private readonly string _serverName;
        private readonly TextWriter _out;
        private readonly Dictionary<string, AddressState> _addresses = new Dictionary<string, AddressState>(StringComparer.OrdinalIgnoreCase);
        private readonly List<ServiceRequest> _requests = new List<ServiceRequest>();
        private HttpListener _listener;
        private Thread _thread;

        /// <summary>The service of the profile's Exchange server (a loopback address), printing to the writer.</summary>
        public ToolbarService(Profile profile, string serverName, TextWriter output) {
            _profile = profile;
            _serverName = serverName;
            _out = output ?? TextWriter.Null;
            DisabledAddresses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            ListenAddresses = new List<string>();
            Settings = new List<string>();
        }

        /// <summary>More loopback addresses whose web proxy (port 5000) the service answers too.</summary>
        public IList<string> ListenAddresses { get; }

        /// <summary>
        /// Lines added to each configuration: "key=value", a system setting (toolbarimg, toolbarimgurl,
        /// toolbarclientsynctype, ...), or "{filter-guid}::KEY=VALUE", a list the service holds for every address from
        /// the start (sender filter UWLE/UWLD/UBLE/UBLD, language filter LCIDS/MODE).
        /// </summary>
        public IList<string> Settings { get; }

        /// <summary>The service's decision for the address from now on: its configuration, or DisableToolbar.</summary>
        public void SetEnabled(string address, bool enabled) {
            lock (_sync) {
                if (enabled) {
                    DisabledAddresses.Remove(address);
                } else {
                    DisabledAddresses.Add(address);
                }
            }
            Print("[service] " + address + (enabled ? " enabled" : " disabled"));
        }

        /// <summary>Addresses answered with DisableToolbar.</summary>
        public ISet<string> DisabledAddresses { get; }

        /// <summary>Answer only by mail: the web proxy refuses the posts (503), the system mails get a reply mail.</summary>
        public bool MailOnly { get; set; }

        /// <summary>The server's lock on the update mode: the update type (1 AskFirst, 2 Automatically, 3 Never) it forces, or null.</summary>
        public int? UpdateTypeLock { get; set; }

        public IList<ServiceRequest> Requests {
            get { lock (_sync) { return _requests.ToArray(); } }
        }

        /// <summary>Listens on the server's loopback address and takes the profile's system mails.</summary>
        public void Start() {
            IPAddress address;
            if (!IPAddress.TryParse(_serverName, out address) || !IPAddress.IsLoopback(address)) {
                throw new ArgumentException("The service stand-in listens on a loopback address only, not on \"" + _serverName + "\"");
            }
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://" + _serverName + ":" + Port + "/");
            foreach (string other in ListenAddresses) {
                if (!IPAddress.TryParse(other, out address) || !IPAddress.IsLoopback(address)) {
                    throw new ArgumentException("The service stand-in listens on a loopback address only, not on \"" + other + "\"");
                }
                _listener.Prefixes.Add("http://" + other + ":" + Port + "/");
            }
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true, Name = "Toolbar service stand-in" };
            _thread.Start();
            _profile.MessageSent += Profile_MessageSent;
            foreach (string prefix in _listener.Prefixes) {
                Print("[service] listening on " + prefix + "Toolbar.axd" + (MailOnly ? " (answers by mail only)" : string.Empty));
            }
        }

        public void Dispose() {
            _profile.MessageSent -= Profile_MessageSent;
            if (_listener != null) {
                _listener.Close();
                _listener = null;
            }
        }

        private void Listen() {
            HttpListener listener = _listener;
            while (listener != null && listener.IsListening) {
                HttpListenerContext context;
                try {
                    context = listener.GetContext();
                } catch (Exception) {
                    return;
                }
                try {
                    Answer(context);
                } catch (Exception ex) {
                    Print("[service] request failed: " + ex);
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
            }
        }

        /// <summary>POST /Toolbar.axd with type=2&amp;smtp=...&amp;data=base64(obfuscated request).</summary>
        private void Answer(HttpListenerContext context) {
            HttpListenerResponse response = context.Response;
            if (context.Request.HttpMethod != "POST" || !string.Equals(context.Request.Url.AbsolutePath, "/Toolbar.axd", StringComparison.OrdinalIgnoreCase)) {
                response.StatusCode = 404;
                response.Close();
                return;
            }
            string form;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) {
                form = reader.ReadToEnd();
            }
            System.Collections.Specialized.NameValueCollection fields = HttpUtility.ParseQueryString(form);
            string smtpAddress = fields["smtp"];
            string url = "http://" + context.Request.Url.Authority + context.Request.Url.AbsolutePath;
            if (MailOnly) {
                Print("[service] " + url + " refused the post from " + smtpAddress + " (503): the service answers by mail only");
                response.StatusCode = 503;
                response.Close();
                return;
            }
            byte[] answer = Handle(url, smtpAddress, Convert.FromBase64String(fields["data"] ?? string.Empty));
            byte[] body;
            if (answer != null) {
                UserOutlookToolbarConfigurationMailHandler.CreateToolbarFilterConfigurationChangedMail_ViaWebProxy(answer, out body);
            } else {
                body = UserOutlookToolbarConfigurationMailHandler.WebProxyNoDataAvailable;
            }
            response.ContentType = "application/octet-stream";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        /// <summary>A system mail to one of the profile's own mailboxes: taken here and answered by a reply mail.</summary>
        private void Profile_MessageSent(object sender, MessageSentEventArgs e) {
            StoredMessage message = e.Message;
            Attachment attachment = message.Attachments.Count == 1 ? message.Attachments[0] : null;
            if (attachment == null || attachment.FileName != "Config.dat" || message.Subject == null
                || !UserOutlookToolbarConfigurationMailHandler.IsToolbarConfigurationMail_WithAttachment(message.Subject, message.Body)) {
                return;
            }
            foreach (string recipient in message.Recipients) {
                if (FindMailbox(recipient) != null) {
                    byte[] answer = Handle("mail", recipient, (byte[])attachment.Data.Clone());
                    if (answer != null) {
                        ReplyByMail(recipient, answer);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Decodes a request that came by "mail" or was posted to the web proxy's URL, acts on each command and builds the
        /// answer; null when there is none.
        /// </summary>
        public byte[] Handle(string via, string communicationAddress, byte[] obfuscated) {
            List<string> addresses;
            List<ParsedToolbarCommand> commands;
            if (!UserOutlookToolbarConfigurationMailHandler.ParseConfigurationMailToolbar_WithAttachment(obfuscated, out addresses, out commands)) {
                Print("[service] " + via + " request from " + communicationAddress + " could not be read");
                return null;
            }
            if (addresses.Count == 0 && commands.Count == 1) {
                addresses.Add(communicationAddress);
            }
            List<byte[]> answers = new List<byte[]>();
            lock (_sync) {
                for (int index = 0; index != commands.Count && index != addresses.Count; index++) {
                    ServiceRequest request = Act(via, communicationAddress, addresses[index], commands[index]);
                    bool disabled = DisabledAddresses.Contains(addresses[index]);
                    answers.Add(UserOutlookToolbarConfigurationMailHandler.FormatConfigurationForTransfer_WithAttachment(
                        ToolbarCommandDirectionEnum.ServerToToolbar,
                        disabled ? ToolbarCommandTypeEnum.DisableToolbar : ToolbarCommandTypeEnum.FilterSettings,
                        ToolbarClientTypeEnum.Server,
                        Conversion.ConvertVersionNumberToLong(ServerVersion),
                        disabled ? string.Empty : Configuration(addresses[index])));
                    request.Answer = disabled ? "DisableToolbar" : "configuration";
                    Print("[service]   answered " + request.Answer + (via == "mail" ? " by mail" : string.Empty));
                    _requests.Add(request);
                }
            }
            return UserOutlookToolbarConfigurationMailHandler.FormatConfigurationForTransfer_WithAttachment(addresses.GetRange(0, answers.Count), answers);
        }

        private ServiceRequest Act(string via, string communicationAddress, string address, ParsedToolbarCommand command) {
            ServiceRequest request = new ServiceRequest(via == "mail" ? via : "http", command.ToolbarCommandType, communicationAddress, address) { Url = via == "mail" ? null : via };
            foreach (Guid guid in command.FilterGuids) {
                foreach (KeyValuePair<string, string> pair in command.GetFilterSettings(guid)) {
                    request.DataLines.Add(guid.ToString("B") + "::" + pair.Key + "=" + pair.Value);
                }
            }
            Print("[service] " + via + " " + command.ToolbarCommandType + " from " + communicationAddress + " for " + address);
            foreach (string line in request.DataLines) {
                Print("[service]     " + line);
            }
            AddressState state = State(address);
            switch (command.ToolbarCommandType) {
                case ToolbarCommandTypeEnum.FilterSettings:
                    bool updated;
                    state.Sender.ProcessToolbarCommand(ToolbarCommandDirectionEnum.ToolbarToServer, null, command.GetFilterSettings(state.Sender.ModuleGuid), out updated);
                    Dictionary<string, string> language = new Dictionary<string, string>(command.GetFilterSettings(state.Language.ModuleGuid), StringComparer.InvariantCultureIgnoreCase);
                    language.Remove("SUPPORTEDLANGUAGES");
                    state.Language.ProcessToolbarCommand(ToolbarCommandDirectionEnum.ToolbarToServer, null, language, out updated);
                    break;
                case ToolbarCommandTypeEnum.BlockEmail:
                case ToolbarCommandTypeEnum.UnblockEmail:
                    string actions;
                    command.GetFilterSettings(SystemSettingsGuid).TryGetValue("applyactionv2", out actions);
                    request.Subjects.AddRange(ActionSubjects(actions));
                    if (command.ToolbarCommandType == ToolbarCommandTypeEnum.BlockEmail) {
                        state.Blocked += request.Subjects.Count;
                    } else {
                        state.Unblocked += request.Subjects.Count;
                    }
                    Print("[service]     " + command.ToolbarCommandType + " of " + request.Subjects.Count + " mail(s): " + string.Join(" | ", request.Subjects));
                    break;
                case ToolbarCommandTypeEnum.EmptyPellaLorFolder:
                    Store mailbox = FindMailbox(address);
                    Folder junk = mailbox != null ? mailbox.GetDefaultFolder(DefaultFolder.Junk) : null;
                    if (junk != null) {
                        foreach (StoredMessage message in junk.Messages) {
                            message.Delete();
                            request.Subjects.Add(message.Subject);
                        }
                    }
                    Print("[service]     emptied " + (junk != null ? junk.Name : "no folder") + ": " + request.Subjects.Count + " mail(s) deleted");
                    break;
            }
            return request;
        }

        /// <summary>The address's full configuration: system settings with statistics, then its sender and language lists.</summary>
        private string Configuration(string address) {
            AddressState state = State(address);
            long blocked = 0, unblocked = 0;
            foreach (AddressState each in _addresses.Values) {
                blocked += each.Blocked;
                unblocked += each.Unblocked;
            }
            StringBuilder data = new StringBuilder();
            Action<string, object> line = (key, value) => data.Append(SystemSettings + "::" + key + "=" + Convert.ToString(value, CultureInfo.InvariantCulture) + "\r\n");
            line("toolbarsettingsversion", 1);
            line("toolbarserverversion", Conversion.ConvertVersionNumberToLong(ServerVersion));
            line("toolbarprocessed", blocked + unblocked);
            line("toolbarblocked", blocked);
            line("toolbarignored", unblocked);
            line("toolbaruserprocessed", state.Blocked + state.Unblocked);
            line("toolbaruserblocked", state.Blocked);
            line("toolbaruserignored", state.Unblocked);
            line("toolbarcommunityprocessed", blocked + unblocked);
            line("toolbarcommunityblocked", blocked);
            line("toolbarcommunitytimestamp", DateTime.UtcNow.ToFileTimeUtc());
            if (UpdateTypeLock.HasValue) {
                line("toolbarclientinitupdateallowed", 0);
                line("toolbarclientupdatetype", UpdateTypeLock.Value);
            }
            foreach (string setting in Settings) {
                if (setting.IndexOf("::", StringComparison.Ordinal) == -1) {
                    data.Append(SystemSettings + "::" + setting + "\r\n");
                }
            }
            data.Append(state.Sender.GetConfigurationAsString());
            data.Append(state.Language.GetConfigurationAsString());
            return data.ToString();
        }

        /// <summary>The subjects of "n|" followed by 7 hex fields per mail, each ending in '|' (the subject is the second).</summary>
        private static IEnumerable<string> ActionSubjects(string actions) {
            string[] fields = (actions ?? "0|").Split('|');
            int count = int.Parse(fields[0], CultureInfo.InvariantCulture);
            for (int index = 0; index != count && 2 + index * 7 < fields.Length; index++) {
                string subject = Encoding.UTF8.GetString(PropertyTags.FromHex(fields[2 + index * 7]));
                yield return subject == "$[NULL]$" ? null : subject;
            }
        }

        /// <summary>The answer as a system mail (attachment form) created in the Inbox of the address's mailbox.</summary>
        private void ReplyByMail(string address, byte[] answer) {
            Store mailbox = FindMailbox(address);
            if (mailbox == null) {
                Print("[service] no mailbox for " + address + ": no reply mail");
                return;
            }
            string subject, body;
            byte[] attachment;
            UserOutlookToolbarConfigurationMailHandler.CreateToolbarFilterConfigurationChangedMail_WithAttachment(answer, out subject, out body, out attachment);
            StoredMessage reply = new StoredMessage {
                Subject = subject,
                Body = body,
                SenderName = mailbox.OwnerName,
                SenderAddress = mailbox.OwnerSmtpAddress,
                SenderAddressType = "SMTP",
                SenderSmtpAddress = mailbox.OwnerSmtpAddress,
                UnRead = true
            };
            reply.Recipients.Add(mailbox.OwnerSmtpAddress);
            reply.Attachments.Add(new Attachment("Config.dat", attachment));
            mailbox.GetDefaultFolder(DefaultFolder.Inbox).Add(reply);
        }

        private Store FindMailbox(string address) {
            foreach (Store store in _profile.Stores) {
                if (store.IsExchange && string.Equals(store.OwnerSmtpAddress, address, StringComparison.OrdinalIgnoreCase)) {
                    return store;
                }
            }
            return null;
        }

        private AddressState State(string address) {
            AddressState state;
            if (!_addresses.TryGetValue(address, out state)) {
                state = new AddressState();
                state.Language.SupportedLanguages = (int[])SupportedLanguages.Clone();
                Dictionary<Guid, Dictionary<string, string>> lists = new Dictionary<Guid, Dictionary<string, string>> {
                    { state.Sender.ModuleGuid, new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase) },
                    { state.Language.ModuleGuid, new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase) }
                };
                foreach (string setting in Settings) {
                    int separator = setting.IndexOf("::", StringComparison.Ordinal);
                    int equals = separator != -1 ? setting.IndexOf('=', separator) : -1;
                    Dictionary<string, string> list;
                    if (equals != -1 && lists.TryGetValue(new Guid(setting.Substring(0, separator)), out list)) {
                        list[setting.Substring(separator + 2, equals - separator - 2)] = setting.Substring(equals + 1);
                    }
                }
                bool updated;
                state.Sender.ProcessToolbarCommand(ToolbarCommandDirectionEnum.ToolbarToServer, null, lists[state.Sender.ModuleGuid], out updated);
                state.Language.ProcessToolbarCommand(ToolbarCommandDirectionEnum.ToolbarToServer, null, lists[state.Language.ModuleGuid], out updated);
                _addresses.Add(address, state);
            }
            return state;
        }

        private void Print(string text) {
            lock (_out) {
                _out.WriteLine(text);
                _out.Flush();
            }
        }

        private sealed class AddressState {
            public readonly SenderFilterUserSettings Sender = new SenderFilterUserSettings();
            public readonly LanguageFilterUserSettings Language = new LanguageFilterUserSettings();
            public long Blocked;
            public long Unblocked;
        }
    }

    /// <summary>One command the service handled: how it came, its type, addresses, data lines, and what it did.</summary>
    public sealed class ServiceRequest {
        internal ServiceRequest(string via, ToolbarCommandTypeEnum commandType, string communicationAddress, string address) {
            Via = via;
            CommandType = commandType;
            CommunicationAddress = communicationAddress;
            Address = address;
        }

        /// <summary>"http" or "mail".</summary>
        public string Via { get; }
        /// <summary>The web proxy's URL it was posted to (http).</summary>
        public string Url { get; internal set; }
        public ToolbarCommandTypeEnum CommandType { get; }
        public string CommunicationAddress { get; }
        public string Address { get; }
        public List<string> DataLines { get; } = new List<string>();
        /// <summary>Block/Unblock: the subjects of the mails acted on; EmptyPellaLorFolder: of the mails deleted.</summary>
        public List<string> Subjects { get; } = new List<string>();
        /// <summary>"configuration" or "DisableToolbar".</summary>
        public string Answer { get; internal set; }
    }
}
