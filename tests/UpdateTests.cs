using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Update.Communication;
using PellaLor.Exchange.Toolbar.Outlook.UI;
using PellaLor.Exchange.Toolbar.Outlook.Update;
using Stubs.Host;
using Stubs.Mail;
using Xunit;

namespace PellaLor.Exchange.Toolbar.Outlook.Tests
{
    // The update check asks its fixed address through the proxy each test sets (WebRequest.DefaultWebProxy) to the
    // update service stand-in on a free loopback port; the tests share the registry and the download folder.
    [Collection(AddinHostCollection.Name)]
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// Locale id passed as the language to every UpdateManager call; it is also the first id
        /// given to TextResource.Initialize.
        /// </summary>
        private const int English = 2057;
        /// <summary>
        /// Captured before the constructor replaces the proxy, so Dispose can put back whatever was
        /// set before this test.
        /// </summary>
        private readonly IWebProxy _savedProxy = WebRequest.DefaultWebProxy;
        /// <summary>
        /// Field initializers run before the constructor body, so the folder and its manifest exist
        /// before the service starts on it.
        /// </summary>
        private readonly string _folder = UpdateFolder(Newer);
        private readonly UpdateService _service;

        public UpdateTests()
        {
            // An existing trace source is kept; one is created only when none has been set yet.
            if (TraceManager.TraceSource == null)
            {
                TraceManager.TraceSource = new TraceSource("UpdateTests");
            }
            TextResource.Initialize(AppDomain.CurrentDomain.BaseDirectory, new[] { 2057, 1031, 1043, 1036, 3082, 1030 }, @"Resources\Common\Text");
            _service = new UpdateService(_folder, null);
            // ProxyUri is read only after Start, once the service is running.
            _service.Start(0);
            WebRequest.DefaultWebProxy = new WebProxy(_service.ProxyUri, true);
        }

        public void Dispose()
        {
            // Steps run in order: the proxy is restored before its service is disposed,
            // UpdateManager is reset for the next test, and the folder is deleted last,
            // recursively.
            WebRequest.DefaultWebProxy = _savedProxy;
            _service.Dispose();
            UpdateManager.Initialize();
            Directory.Delete(_folder, true);
        }

        /// <summary>The add-in's own version (what it sends as Lsn) and the next major version.</summary>
        internal static Version Current => typeof(AddinModule).Assembly.GetName().Version;
        internal static Version Newer => new Version(Current.Major + 1, 0, 0, 0);

        /// <summary>A copy of the example update folder (stand-in installer, release notes) offering the version.</summary>
        internal static string UpdateFolder(Version version)
        {
            // A fresh GUID in "N" form (32 hex digits) gives each call its own folder, so
            // File.Copy below, which does not overwrite, never meets an existing file.
            string folder = Path.Combine(Path.GetTempPath(), "updates-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string file in new[] { "Setup.exe", "ReleaseNotes.txt" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates", file), Path.Combine(folder, file));
            }
            Offer(folder, version);
            return folder;
        }

        internal static void Offer(string folder, Version version)
        {
            // Rewrites the manifest in place, so calling this again on an existing folder changes
            // what it offers; the two notes lines are what the tests expect joined with CRLF.
            File.WriteAllLines(Path.Combine(folder, UpdateService.ManifestName), new[] { "Setup.exe " + version + " installer", "ReleaseNotes.txt " + version, "notes: Faster Block", "notes: and Unblock" });
        }

        [Fact]
        public void CheckForUpdateFindsANewerVersionAndNoneWhenTheAddinIsAsNew()
        {
            bool available;
            string description;
            Assert.True(UpdateManager.CheckForUpdate(English, false, null, out available, out description));
            Assert.True(available);
            Assert.Contains("v" + Newer, description);
            Assert.Contains("Faster Block\r\nand Unblock", description);
            // The first recorded request must carry the product version, as a long, as its Lsn
            // value.
            Assert.Contains("Lsn=" + Conversion.ConvertVersionNumberToLong(AddinConfiguration.ProductVersion) + " ", _service.Requests[0]);

            // Once the offered version equals the add-in's own, the same check reports nothing
            // available and an empty description.
            Offer(_folder, Current);
            Assert.True(UpdateManager.CheckForUpdate(English, false, null, out available, out description));
            Assert.False(available);
            Assert.Equal("", description);
        }

        [Fact]
        public void CorruptDownloadIsRefusedAndNothingIsLaunched()
        {
            _service.Corrupt = true;

            Assert.False(UpdateManager.RunUpdate(English, false, null));

            // Exactly five GETs of Setup.exe are expected while the corrupt download is refused.
            Assert.Equal(5, _service.Requests.Count(request => request.StartsWith("[updates] GET Setup.exe")));
            // Setup.log is what UpdateRun treats as proof that the installer ran, so its absence
            // means nothing was launched.
            Assert.False(File.Exists(Path.Combine(AddinConfiguration.DownloadDirectory, "Setup.log")));
        }

        [Fact]
        public void Md5MismatchIsRefused()
        {
            byte[] data = Encoding.ASCII.GetBytes("installer");
            string md5 = Conversion.ConvertToHexString(System.Security.Cryptography.MD5.Create().ComputeHash(data));
            // The expected hash is passed in lowercase here and as returned below, so both forms
            // must validate.
            Assert.Equal(TriState.True, ProductUpdateResponseFileEntry.ValidateMD5(md5.ToLowerInvariant(), new MemoryStream(data)));
            // Flipping one bit of the first byte changes the hash, so the same expected value must
            // now give False.
            data[0] ^= 1;
            Assert.Equal(TriState.False, ProductUpdateResponseFileEntry.ValidateMD5(md5, new MemoryStream(data)));
            // Data that is not gzip cannot be read through GZipStream, and that must give Unknown
            // rather than a mismatch.
            Assert.Equal(TriState.Unknown, ProductUpdateResponseFileEntry.ValidateMD5(md5, new System.IO.Compression.GZipStream(new MemoryStream(data), System.IO.Compression.CompressionMode.Decompress)));
        }

        [Fact]
        public void LsnOrdersVersionsPartByPart()
        {
            Assert.True(Conversion.ConvertVersionNumberToLong("5.2.0.7") > Conversion.ConvertVersionNumberToLong("5.2.0.6"));
            // 5.10 must beat 5.9.65535.65535, so the minor part outweighs any build and revision
            // up to 65535 each, which a string comparison would get wrong.
            Assert.True(Conversion.ConvertVersionNumberToLong("5.10.0.0") > Conversion.ConvertVersionNumberToLong("5.9.65535.65535"));
            Assert.True(Conversion.ConvertVersionNumberToLong("0.0.0.1") > Conversion.ConvertVersionNumberToLong("0.0.0.0"));
        }

        [Fact]
        public void BackgroundCheckShowsTheUpdateWhoseUpdateButtonLaunchesTheInstaller()
        {
            UpdateReport report = UpdateRun.Start(_folder, null);

            Assert.Contains("Faster Block", report.ReleaseNotes);
            Assert.True(report.InstallerRan);
            // Records that the service's log line for the background check listed 2 files.
            Assert.Contains(report.Requests, request => request.Contains(" in the background -> 2 file(s)"));
            Assert.Contains(report.Requests, request => request.StartsWith("[updates] GET ReleaseNotes.txt"));
        }

        [Fact]
        public void ServersLockOnTheUpdateModeStopsTheBackgroundCheck()
        {
            // The NeverUpdate lock, passed as an int, must be stored as UpdateType "3".
            UpdateReport report = UpdateRun.Start(_folder, (int)PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.ToolbarClientUpdateTypeEnum.NeverUpdate);

            Assert.Equal("3", report.UpdateType);
            Assert.Null(report.ReleaseNotes);
            // With the lock in place no request reaches the service at all.
            Assert.Empty(report.Requests);
        }
    }

    /// <summary>
    /// Serializable so the report is copied back out of the Outlook domain; the array in Requests
    /// keeps the copy simple.
    /// </summary>
    [Serializable]
    public sealed class UpdateReport
    {
        public string UpdateType;
        public string ReleaseNotes;
        public bool InstallerRan;
        public string[] Requests;
    }

    /// <summary>
    /// Starts the add-in as AddinHarness does, with the background check's wait cut to 100 ms and its own update
    /// service stand-in, clicks Update in the update dialog the check shows, and waits for the installer.
    /// </summary>
    public sealed class UpdateRun : MarshalByRefObject
    {
        public static UpdateReport Start(string folder, int? updateTypeLock)
        {
            // UpdateRun derives from MarshalByRefObject, so Run executes in the Outlook domain and
            // only the report crosses back.
            return AddinHarness.InOutlookDomain<UpdateRun, UpdateReport>(run => run.Run(folder, updateTypeLock));
        }

        public UpdateReport Run(string folder, int? updateTypeLock)
        {
            // The false argument means no error if the key is missing; recreating it keeps earlier
            // runs' values, such as UpdateType, out of this one.
            Registry.CurrentUser.DeleteSubKeyTree(AddinHost.RegistryPath, false);
            AddinHost.EnsureRegistryKey();
            UpdateService.SetCheckInterval(100);
            var report = new UpdateReport();
            var updates = new UpdateService(folder, null);
            updates.Start(0);
            WebRequest.DefaultWebProxy = new WebProxy(updates.ProxyUri, true);
            Profile profile = ProfileLoader.Parse(new[] { "store: exchange", "owner: Test User <user@contoso.test>", "folder: Inbox" });
            ToolbarService service = AddinStart.StartService(profile);
            // The lock is set before the host starts, so the first update check already sees it.
            service.UpdateTypeLock = updateTypeLock;
            var host = new AddinHost(profile, "16.0.0.0");
            string log = Path.Combine(AddinConfiguration.DownloadDirectory, "Setup.log");
            UpdateForm clicked = null;
            // A Forms timer ticks through this thread's message loop, so it can fire during the
            // waits below.
            var timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                // The innermost dialog: checks posted while the add-in was still busy starting open nested ones.
                UpdateForm form = Application.OpenForms.OfType<UpdateForm>().LastOrDefault();
                TextBox notes = form != null ? AddinHarness.Field<TextBox>(form, "_txtReleaseNotes") : null;
                // Dialogs whose release notes are still empty are skipped, and so is the one
                // already clicked.
                if (notes == null || notes.Text.Length == 0 || form == clicked)
                {
                    return;
                }
                // After the first click any further dialog is closed unclicked, so Update is
                // pressed at most once.
                if (clicked != null)
                {
                    form.Close();
                    return;
                }
                report.ReleaseNotes = notes.Text;
                clicked = form;
                // The check restarts when the dialog goes: back to the code's own interval.
                UpdateService.SetCheckInterval(null);
                AddinHarness.Field<Button>(form, "_btnUpdate").PerformClick();
            };
            try
            {
                timer.Start();
                host.Start();
                if (updateTypeLock.HasValue)
                {
                    // With a lock, wait until UpdateType is stored, then keep pumping for 500 ms
                    // so a background check that ought not to run has time to show itself.
                    AddinStart.WaitFor(() => AddinConfiguration.GetConfigurationValue("UpdateType", "") != "");
                    Stopwatch wait = Stopwatch.StartNew();
                    while (wait.ElapsedMilliseconds < 500)
                    {
                        AddinStart.Pump();
                    }
                }
                else
                {
                    // Without a lock, done once the installer has written its log and no update
                    // dialog remains open.
                    AddinStart.WaitFor(() => File.Exists(log) && Application.OpenForms.OfType<UpdateForm>().Count() == 0);
                }
                report.UpdateType = AddinConfiguration.GetConfigurationValue("UpdateType", "");
                report.InstallerRan = File.Exists(log);
                report.Requests = updates.Requests.ToArray();
                return report;
            }
            finally
            {
                // The timer goes first so it cannot click during teardown; the check interval is
                // reset even when the run fails.
                timer.Dispose();
                host.Stop();
                service.Dispose();
                updates.Dispose();
                UpdateService.SetCheckInterval(null);
                AddinHost.EndProcess();
            }
        }
    }
}
