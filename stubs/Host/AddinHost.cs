// Part of the start (stubs/Host), standing in for Outlook loading the add-in through Add-in Express (no Office host
// here): the installer's registry key (and Windows' registry handles, RegistryHandles), the Outlook application and its explorer over the stand-in mail store, and the
// add-in's life cycle (create AddinModule, OnRibbonBeforeCreate, AddinInitialize, AddinStartupComplete; AddinFinalize
// and Dispose at the end), without any window of its own.
using System;
using System.IO;
using AddinExpress.MSO;
using Microsoft.Win32;
using Outlook;
using PellaLor.Common.Threading;
using PellaLor.Exchange.Toolbar.Outlook;
using Stubs.Mail;

namespace Stubs.Host {
    public sealed class AddinHost {
        /// <summary>The installer's key: HKCU\Software\PellaLor Enterprise\Exchange\Toolbar\Outlook.</summary>
        public const string RegistryPath = @"Software\PellaLor Enterprise\Exchange\Toolbar\Outlook";

        static AddinHost() {
            RegistryHandles.Install();
        }

        /// <summary>The host for the profile as the Outlook version ("16.0.0.0", "12.0.0.0", ...).</summary>
        public AddinHost(Profile profile, string hostVersion) {
            Profile = profile;
            HostVersion = hostVersion;
            Application = new ApplicationClass(profile);
            Explorer = new Explorer(Application);
            Store store = profile.DefaultStore;
            Explorer.CurrentFolder = store != null ? store.GetDefaultFolder(DefaultFolder.Inbox) ?? store.IpmRootFolder : null;
            Application.CurrentExplorer = Explorer;
        }

        public Profile Profile { get; }
        public string HostVersion { get; }
        public ApplicationClass Application { get; }
        public Explorer Explorer { get; }
        public AddinModule Module { get; private set; }

        /// <summary>The explorer is the ribbon UI from Outlook 2010 (14.0) on, the command-bar UI before.</summary>
        public bool RibbonUI {
            get { return new Version(HostVersion).Major >= 14; }
        }

        /// <summary>Writes the installer's key with InstallationPath = the add-in's folder, where missing.</summary>
        public static void EnsureRegistryKey() {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPath)) {
                if (key.GetValue("InstallationPath") == null) {
                    // CodeBase: where the add-in was loaded from, also when the runtime runs a shadow copy of it.
                    key.SetValue("InstallationPath", Path.GetDirectoryName(new Uri(typeof(AddinModule).Assembly.CodeBase).LocalPath));
                }
            }
        }

        /// <summary>Loads the add-in on this (the UI) thread, as Add-in Express does when Outlook starts.</summary>
        public void Start() {
            Module = new AddinModule();
            Module.HostApplication = Application;
            Module.HostVersion = HostVersion;
            Module.OutlookProfileName = Profile.Name;
            Module.RaiseRibbonBeforeCreate("Microsoft.Outlook.Explorer");
            Module.RaiseAddinInitialize();
            Module.RaiseAddinStartupComplete();
        }

        /// <summary>The explorer shows another folder: the add-in hears of it first.</summary>
        public void SwitchFolder(Folder folder) {
            foreach (object component in Module.GetContainer().Components) {
                ADXOutlookAppEvents events = component as ADXOutlookAppEvents;
                if (events != null) {
                    events.RaiseExplorerBeforeFolderSwitch(new MAPIFolder(Application, folder));
                }
            }
            Explorer.CurrentFolder = folder;
            Explorer.SetSelection(new StoredMessage[0]);
        }

        /// <summary>
        /// What the end of Outlook's process does to the add-in: its timer thread (TaskTimer, which outlives the
        /// add-in) stops. Mono would otherwise stop it from its finalizer at exit, which hangs the exit for 40 seconds.
        /// </summary>
        public static void EndProcess() {
            TaskTimer timer = TaskTimer.Current;
            if (timer != null) {
                timer.Dispose();
            }
        }

        /// <summary>Unloads the add-in, as Add-in Express does when Outlook closes.</summary>
        public void Stop() {
            if (Module != null) {
                Module.RaiseAddinFinalize();
                Module.Dispose();
                Module = null;
            }
        }
    }
}
