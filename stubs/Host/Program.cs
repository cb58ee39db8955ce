// The start (stubs/Host, Host.exe), standing in for Outlook with Add-in Express loading the add-in (no Office host
// here): writes the installer's registry key, reads the mail profile file, starts the stand-in for the product's
// Exchange-side service, loads the add-in and shows the explorer window; closing it unloads the add-in.
// Usage: Host.exe PROFILE-FILE [--outlook 16|12] [--disable ADDRESS]... [--mail-only] [--setting LINE]... [--logo BMP-FILE]
//        [--listen ADDRESS]... [--sync-seconds N] [--browser PROGRAM] [--server-version VERSION]
//        [--updates FOLDER [--update-port N] [--corrupt-updates]] [--update-check SECONDS] [--lock-updates 1|2|3]
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Stubs.Mail;

namespace Stubs.Host {
    public static class Program {
        private const string Usage = "Usage: Host.exe PROFILE-FILE [--outlook 16|12] [--disable ADDRESS]... [--mail-only] [--setting LINE]... [--logo BMP-FILE]"
            + " [--listen ADDRESS]... [--sync-seconds N] [--browser PROGRAM] [--server-version VERSION]"
            + " [--updates FOLDER [--update-port N] [--corrupt-updates]] [--update-check SECONDS] [--lock-updates 1|2|3]";

        [STAThread]
        public static int Main(string[] args) {
            string profileFile = null;
            string hostVersion = "16.0.0.0";
            List<string> disabled = new List<string>();
            bool mailOnly = false;
            List<string> settings = new List<string>();
            List<string> listen = new List<string>();
            int? syncSeconds = null;
            string browser = null;
            int number;
            string serverVersion = null;
            string updates = null;
            int updatePort = UpdateService.DefaultPort;
            bool corruptUpdates = false;
            int? updateCheck = null;
            int? lockUpdates = null;
            for (int index = 0; index < args.Length; index++) {
                string arg = args[index];
                if (arg == "--outlook" && index + 1 < args.Length && (args[index + 1].StartsWith("16") || args[index + 1].StartsWith("12"))) {
                    hostVersion = args[++index].Substring(0, 2) + ".0.0.0";
                } else if (arg == "--disable" && index + 1 < args.Length) {
                    disabled.Add(args[++index]);
                } else if (arg == "--server-version" && index + 1 < args.Length) {
                    serverVersion = args[++index];
                } else if (arg == "--mail-only") {
                    mailOnly = true;
                } else if (arg == "--setting" && index + 1 < args.Length) {
                    settings.Add(args[++index]);
                } else if (arg == "--logo" && index + 1 < args.Length) {
                    settings.Add("toolbarimg=" + Convert.ToBase64String(File.ReadAllBytes(args[++index])));
                } else if (arg == "--listen" && index + 1 < args.Length) {
                    listen.Add(args[++index]);
                } else if (arg == "--sync-seconds" && index + 1 < args.Length && int.TryParse(args[index + 1], out number)) {
                    syncSeconds = number;
                    index++;
                } else if (arg == "--browser" && index + 1 < args.Length) {
                    browser = Path.GetFullPath(args[++index]);
                } else if (arg == "--updates" && index + 1 < args.Length) {
                    updates = args[++index];
                } else if (arg == "--update-port" && index + 1 < args.Length) {
                    updatePort = int.Parse(args[++index]);
                } else if (arg == "--corrupt-updates") {
                    corruptUpdates = true;
                } else if (arg == "--update-check" && index + 1 < args.Length) {
                    updateCheck = int.Parse(args[++index]);
                } else if (arg == "--lock-updates" && index + 1 < args.Length) {
                    lockUpdates = int.Parse(args[++index]);
                } else if (!arg.StartsWith("--") && profileFile == null) {
                    profileFile = arg;
                } else {
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
            }
            if (profileFile == null) {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            AddinHost.EnsureRegistryKey();
            HostSettings.SetSynchronizationDelay(syncSeconds);
            if (browser != null) {
                HostSettings.SetDefaultBrowser(browser);
            }
            UpdateService.SetCheckInterval(updateCheck * 1000);
            Profile profile = ProfileLoader.Load(profileFile);
            Store mailbox = profile.DefaultStore;
            using (UpdateService updateService = updates != null ? new UpdateService(updates, Console.Out) { Corrupt = corruptUpdates } : null)
            using (ToolbarService service = new ToolbarService(profile, mailbox != null ? mailbox.ServerName : null, Console.Out) { MailOnly = mailOnly, UpdateTypeLock = lockUpdates }) {
                service.DisabledAddresses.UnionWith(disabled);
                foreach (string line in settings) {
                    service.Settings.Add(line);
                }
                foreach (string address in listen) {
                    service.ListenAddresses.Add(address);
                }
                service.ServerVersion = serverVersion ?? service.ServerVersion;
                service.Start();
                if (updateService != null) {
                    updateService.Start(updatePort);
                }

                Application.EnableVisualStyles();
                // As Windows Forms does where no handler is set: an exception that a control's handler lets escape is shown
                // in its dialog (Continue goes on, Quit ends the program). Mono's own default ends the message loop.
                Application.ThreadException += (sender, e) => {
                    Console.WriteLine("[host] unhandled exception: " + e.Exception.GetType().FullName + ": " + e.Exception.Message);
                    using (ThreadExceptionDialog dialog = new ThreadExceptionDialog(e.Exception)) {
                        if (dialog.ShowDialog() == DialogResult.Abort) {
                            Application.Exit();
                        }
                    }
                };
                AddinHost host = new AddinHost(profile, hostVersion);
                using (ExplorerForm form = new ExplorerForm(host)) {
                    IntPtr handle = form.Handle;
                    host.Start();
                    Console.WriteLine("[host] add-in loaded (Outlook " + hostVersion + ", profile \"" + profile.Name + "\")");
                    form.ShowAddinControls();
                    form.AddToolStrip(ServiceMenu.Create(service, profile));
                    Application.Run(form);
                }
                Console.WriteLine("[host] AddinFinalize raised, add-in module disposed");
            }
            AddinHost.EndProcess();
            return 0;
        }
    }
}
