using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Win32;
using Stubs.Host;
using Stubs.Mail;
using Xunit;

namespace PellaLor.Exchange.Toolbar.Outlook.Tests
{
    /// <summary>
    /// Tests that start the add-in share the registry, the service port and the add-in's process-wide singletons,
    /// so they run one at a time.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public sealed class AddinHostCollection
    {
        public const string Name = "Add-in host";
    }

    /// <summary>
    /// The add-in reads InstallationPath once per AppDomain and the host writes it only where missing, so a key left
    /// by a run from another folder would send this run to that folder's Resources: every domain of the run starts
    /// with the value of this build.
    /// </summary>
    internal static class InstallationPathOfThisBuild
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Write()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AddinHost.RegistryPath))
            {
                key.DeleteValue("InstallationPath", false);
            }
            AddinHost.EnsureRegistryKey();
        }
    }

    /// <summary>What one start left: the registry state of the address, the main ribbon's buttons, the service's log.</summary>
    [Serializable]
    public sealed class StartReport
    {
        public string ToolbarEnabled;
        public Dictionary<string, bool> ButtonEnabled = new Dictionary<string, bool>();
        public List<string> Requests = new List<string>();
    }

    /// <summary>
    /// Starts the add-in as stubs/Host does (registry key, mail profile, service stand-in, the Add-in Express life
    /// cycle), without its window. Each start runs in an AppDomain of its own, as each Outlook process loads the add-in
    /// once: AddinFinalize ends its singletons for good.
    /// </summary>
    public static class AddinHarness
    {
        public static StartReport Start(string address, string expectedToolbarEnabled, params string[] disabledAddresses)
        {
            return InOutlookDomain<AddinStart, StartReport>(start => start.Run(address, expectedToolbarEnabled, disabledAddresses));
        }

        /// <summary>A private field of the object or of one of its base classes.</summary>
        internal static T Field<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); ; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
                if (field != null)
                {
                    return (T)field.GetValue(owner);
                }
            }
        }

        /// <summary>A new AppDomain of this run's folder, as an Outlook process that loads the add-in.</summary>
        internal static AppDomain NewOutlookDomain()
        {
            AppDomainSetup current = AppDomain.CurrentDomain.SetupInformation;
            return AppDomain.CreateDomain("Outlook", null, new AppDomainSetup { ApplicationBase = current.ApplicationBase, ConfigurationFile = current.ConfigurationFile });
        }

        /// <summary>Runs <paramref name="run"/> on a new T made in a new Outlook domain, and unloads that domain.</summary>
        internal static TResult InOutlookDomain<T, TResult>(Func<T, TResult> run) where T : MarshalByRefObject
        {
            AppDomain domain = NewOutlookDomain();
            try
            {
                return run((T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }

    /// <summary>The start inside its AppDomain.</summary>
    public sealed class AddinStart : MarshalByRefObject
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        /// <summary>Starts, waits until the registry holds the expected ToolbarEnabled and the buttons follow it, unloads.</summary>
        public StartReport Run(string address, string expectedToolbarEnabled, string[] disabledAddresses)
        {
            Registry.CurrentUser.DeleteSubKeyTree(AddinHost.RegistryPath, false);
            AddinHost.EnsureRegistryKey();
            Profile profile = ProfileLoader.Parse(new[]
            {
                "store: exchange", "owner: Test User <" + address + ">",
                "folder: Inbox", "mail: Spammer <spam@example.test>", "subject: Offer", "body: Buy now"
            });
            ToolbarService service = StartService(profile);
            service.DisabledAddresses.UnionWith(disabledAddresses);
            var report = new StartReport();
            var host = new AddinHost(profile, "16.0.0.0");
            try
            {
                host.Start();
                bool enabled = expectedToolbarEnabled == "1";
                Func<bool> reached = () => AddressValue(address, "ToolbarEnabled") == expectedToolbarEnabled && Button(host, "Block").Enabled == enabled;
                WaitFor(reached);
                // A late message of the add-in could still change the buttons: the state must hold a moment.
                Stopwatch settle = Stopwatch.StartNew();
                while (settle.ElapsedMilliseconds < 300 && reached())
                {
                    Pump();
                }
                report.ToolbarEnabled = AddressValue(address, "ToolbarEnabled");
                foreach (string caption in new[] { "Block", "Unblock", "More", "Empty SPAM folder" })
                {
                    report.ButtonEnabled[caption] = Button(host, caption).Enabled;
                }
                report.Requests.AddRange(service.Requests.Select(request => request.Via + " " + request.CommandType + " " + request.Address + " " + request.Answer));
                return report;
            }
            finally
            {
                host.Stop();
                service.Dispose();
                AddinHost.EndProcess();
            }
        }

        /// <summary>The service on a free loopback address 127.0.0.x, which the profile's mailboxes name as their server.</summary>
        internal static ToolbarService StartService(Profile profile)
        {
            var random = new Random();
            for (int attempt = 0; ; attempt++)
            {
                string server = "127.0.0." + random.Next(2, 255);
                foreach (Store store in profile.Stores.Where(store => store.IsExchange))
                {
                    store.ServerName = server;
                }
                var service = new ToolbarService(profile, server, TextWriter.Null);
                try
                {
                    service.Start();
                    return service;
                }
                catch (Exception) when (attempt < 20)
                {
                    service.Dispose();
                }
            }
        }

        internal static void WaitFor(Func<bool> condition)
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (!condition())
            {
                if (waited.Elapsed > Timeout)
                {
                    throw new TimeoutException("The add-in did not reach the expected state in time");
                }
                Pump();
            }
        }

        internal static void Pump()
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }

        /// <summary>A control of the main (explorer) ribbon by its caption, menus searched too.</summary>
        internal static ADXRibbonComponent Button(AddinHost host, string caption)
        {
            IEnumerable<ADXRibbonComponent> controls = host.Module.GetContainer().Components.OfType<ADXRibbonTab>()
                .Where(tab => (tab.Ribbons & ADXRibbons.msrOutlookExplorer) != 0)
                .SelectMany(tab => tab.Controls.OfType<ADXRibbonGroup>())
                .SelectMany(group => group.Controls);
            controls = controls.Concat(controls.OfType<ADXRibbonMenu>().SelectMany(menu => menu.Controls));
            return controls.First(control => control.Caption == caption);
        }

        /// <summary>A value of the add-in's under the MailboxStoreNN\SmtpAddressNN key of the address.</summary>
        internal static string AddressValue(string address, string name)
        {
            using (RegistryKey top = Registry.CurrentUser.OpenSubKey(AddinHost.RegistryPath))
            {
                foreach (string store in top.GetSubKeyNames())
                {
                    using (RegistryKey storeKey = top.OpenSubKey(store))
                    {
                        foreach (string addressKey in storeKey.GetSubKeyNames())
                        {
                            using (RegistryKey key = storeKey.OpenSubKey(addressKey))
                            {
                                if (string.Equals(key.GetValue("SmtpAddress") as string, address, StringComparison.OrdinalIgnoreCase))
                                {
                                    return key.GetValue(name) as string;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>net48 has no such attribute; the compiler needs one by this name to emit a module initializer.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
