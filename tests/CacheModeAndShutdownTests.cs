/*
 * Starts the add-in in an AppDomain of its own over a profile with one Exchange mailbox and
 * reports what that start or its close left behind. Run sets a Windows Forms timer that clicks a
 * named button of the cache mode warning once that dialog opens. It then reads whether the default
 * store is still cached and the DoNotShowCacheModeWarning registry value. Shutdown notes the two
 * worker threads and whether the store's MessageCreated event has handlers, stops the host, and
 * checks both again along with the log lines written since. The tests share the registry and the
 * service port, so the collection runs them one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using PellaLor.Common.Datatypes;
using PellaLor.Exchange.Toolbar.Outlook.UI;
using Stubs.Host;
using Stubs.Mail;
using Xunit;

namespace PellaLor.Exchange.Toolbar.Outlook.Tests
{
    [Collection(AddinHostCollection.Name)]
    public class CacheModeAndShutdownTests
    {
        [Fact]
        public void YesOnTheCacheModeWarningTakesTheStoreOutOfCachedMode()
        {
            // The button is looked up by control name in the dialog's Controls. A fresh registry
            // drops any stored DoNotShowCacheModeWarning, so the warning shows.
            CacheModeReport report = CacheModeStart.Run("_btnYes", true);

            Assert.Equal("Outlook Cache Mode warning", report.Warning);
            Assert.False(report.Cached);
            // Answering Yes stores no don't-ask flag, so the value stays absent and reads as null.
            Assert.Null(report.DoNotShowCacheModeWarning);
        }

        [Fact]
        public void DontAskAgainIsStoredAndTheNextStartShowsNoWarning()
        {
            CacheModeReport first = CacheModeStart.Run("_btnNoDontAskAgain", true);
            // The second start keeps the registry, so the "1" stored by the first start suppresses
            // the warning. The button is null because no dialog is expected.
            CacheModeReport next = CacheModeStart.Run(null, false);

            Assert.NotNull(first.Warning);
            Assert.True(first.Cached);
            Assert.Equal("1", first.DoNotShowCacheModeWarning);
            Assert.Null(next.Warning);
            // With no warning answered, nothing takes the store out of cached mode.
            Assert.True(next.Cached);
        }

        [Fact]
        public void ClosingStopsTheWorkersAndTheMailboxEventsWithoutAnErrorInTheLog()
        {
            ShutdownReport report = CacheModeStart.Shutdown();

            // Counts the threads captured before the stop that are still alive after it.
            Assert.Equal(0, report.WorkersAlive);
            Assert.True(report.Listening);
            Assert.False(report.ListeningAfterwards);
            Assert.Empty(report.LogErrors);
        }
    }

    [Serializable]
    public sealed class CacheModeReport
    {
        public string Warning;
        public bool Cached;
        public string DoNotShowCacheModeWarning;
    }

    [Serializable]
    public sealed class ShutdownReport
    {
        public int WorkersAlive;
        public bool Listening;
        public bool ListeningAfterwards;
        public string[] LogErrors;
    }

    /// <summary>Starts the add-in over a cached primary mailbox in an AppDomain of its own, as AddinHarness does.</summary>
    public sealed class CacheModeStart : MarshalByRefObject
    {
        private const string Address = "carl@contoso.test";

        public static CacheModeReport Run(string button, bool freshRegistry)
        {
            return AddinHarness.InOutlookDomain<CacheModeStart, CacheModeReport>(start => start.RunHere(button, freshRegistry));
        }

        public static ShutdownReport Shutdown()
        {
            return AddinHarness.InOutlookDomain<CacheModeStart, ShutdownReport>(start => start.ShutdownHere());
        }

        /// <summary>Starts with the warning's button clicked when it shows, until the toolbar is enabled; then unloads.</summary>
        public CacheModeReport RunHere(string button, bool freshRegistry)
        {
            var report = new CacheModeReport();
            // The timer ticks on this thread while WaitFor in RunningAddin's constructor pumps
            // messages with Application.DoEvents, so the modal warning is found and answered
            // during the start.
            var clicker = new System.Windows.Forms.Timer { Interval = 50 };
            clicker.Tick += (sender, e) =>
            {
                CacheModeWarning warning = Application.OpenForms.OfType<CacheModeWarning>().FirstOrDefault();
                // Checking report.Warning makes the click happen only once, even if the dialog is
                // still listed on a later tick.
                if (warning != null && report.Warning == null)
                {
                    report.Warning = warning.Text;
                    ((Button)warning.Controls[button]).PerformClick();
                }
            };
            clicker.Start();
            // The constructor returns only after Block is enabled and both workers run, which
            // happens after the warning has been answered.
            using (RunningAddin addin = new RunningAddin(freshRegistry, true))
            {
                // Disposed inside the using, so the timer cannot tick while Dispose stops the
                // host.
                clicker.Dispose();
                // Read before Dispose ends the host and the process-wide singletons.
                report.Cached = addin.Profile.DefaultStore.IsCached;
            }
            // The registry outlives the AppDomain and the host, so the stored answer can be read
            // after Dispose.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AddinHost.RegistryPath))
            {
                report.DoNotShowCacheModeWarning = key.GetValue("DoNotShowCacheModeWarning") as string;
            }
            return report;
        }

        /// <summary>Starts, closes, and reads what the close left.</summary>
        public ShutdownReport ShutdownHere()
        {
            var report = new ShutdownReport();
            using (RunningAddin addin = new RunningAddin(true, false))
            {
                // Captured before the stop, so the same Thread objects can be checked afterwards.
                Thread[] started = RunningAddin.Workers();
                report.Listening = Listening(addin.Profile.DefaultStore);
                string log = Path.Combine(AddinConfiguration.LogPath, "semoutlook" + DateTime.Now.ToString("yyyyMMdd") + ".log");
                // The log's length before the stop marks where the close's lines begin, so earlier
                // lines of the start are not checked.
                long logLength = new FileInfo(log).Length;

                addin.Host.Stop();

                report.WorkersAlive = started.Count(thread => thread.IsAlive);
                report.ListeningAfterwards = Listening(addin.Profile.DefaultStore);
                // FileShare.ReadWrite allows the open while another handle may still be writing to
                // the file.
                using (var stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    stream.Position = logLength;
                    // Keeps only lines with a tab-delimited Error field.
                    report.LogErrors = new StreamReader(stream).ReadToEnd().Split('\n').Where(line => line.Contains("\tError\t")).ToArray();
                }
            }
            return report;
        }

        /// <summary>Whether anything handles the creation of a message in the store (the add-in's mailbox events).</summary>
        private static bool Listening(Store store)
        {
            // A field-like event keeps its delegates in a private field of the same name, null
            // when no handler is attached. RDOStore subscribes to it on its first handler and
            // unsubscribes after its last.
            return typeof(Store).GetField("MessageCreated", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(store) != null;
        }

        /// <summary>The add-in loaded over a primary mailbox (cached or not) with its service, until the toolbar is enabled and the start is done.</summary>
        private sealed class RunningAddin : IDisposable
        {
            private readonly ToolbarService _service;

            public RunningAddin(bool freshRegistry, bool cached)
            {
                // Without a fresh registry, values of an earlier start, such as
                // DoNotShowCacheModeWarning, stay in place. EnsureRegistryKey then writes only
                // what is missing.
                if (freshRegistry)
                {
                    Registry.CurrentUser.DeleteSubKeyTree(AddinHost.RegistryPath, false);
                }
                AddinHost.EnsureRegistryKey();
                Profile = ProfileLoader.Parse(new[] { "store: exchange", "owner: Carl User <" + Address + ">", "cached: " + (cached ? "yes" : "no"), "folder: Inbox" });
                _service = AddinStart.StartService(Profile);
                Host = new AddinHost(Profile, "16.0.0.0");
                Host.Start();
                // WaitFor gives up after ten seconds with a TimeoutException.
                AddinStart.WaitFor(() => AddinStart.Button(Host, "Block").Enabled && Workers().Length == 2);
            }

            /// <summary>The background workers' threads that run: they start once the start's event handling is done.</summary>
            public static Thread[] Workers()
            {
                object worker = ObjectContainer.ResolveSingleton<AddinBackgroundWorker>(true);
                // Threads not yet created read as null and are dropped, so a length of 2 means
                // both workers exist.
                return new[] { "_thrSettingsSynchronizeWorker", "_thrUpdateWorker" }
                    .Select(name => (Thread)typeof(AddinBackgroundWorker).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(worker))
                    .Where(thread => thread != null).ToArray();
            }

            public Profile Profile { get; }
            public AddinHost Host { get; }

            public void Dispose()
            {
                // Stops the host before disposing the service and ending the process-wide state.
                Host.Stop();
                _service.Dispose();
                AddinHost.EndProcess();
            }
        }
    }
}
