// Part of the start (stubs/Host), standing in for settings of Windows and of the installer that the host writes for a
// try (no Windows here): the default browser (HKCR\HTTP\shell\open\command, which the add-in reads to open a web
// page) and the add-in's SynchronizationDelaySeconds (a shorter wait before each settings synchronisation).
using System;
using System.Globalization;
using Microsoft.Win32;

namespace Stubs.Host {
    public static class HostSettings {
        /// <summary>
        /// Makes the program the default browser: HKCR\HTTP\shell\open\command = "PROGRAM" "%1". Under Mono HKCR is in the
        /// machine's registry folder ($MONO_REGISTRY_PATH, else /etc/mono/registry).
        /// </summary>
        public static void SetDefaultBrowser(string program) {
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"HTTP\shell\open\command")) {
                key.SetValue(null, "\"" + program + "\" \"%1\"");
            }
        }

        /// <summary>The add-in waits this many seconds before each synchronisation; null: its own interval.</summary>
        public static void SetSynchronizationDelay(int? seconds) {
            SetAddinValue("SynchronizationDelaySeconds", seconds);
        }

        /// <summary>Writes a number under the add-in's key, or removes the value (null).</summary>
        internal static void SetAddinValue(string name, int? value) {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AddinHost.RegistryPath)) {
                if (value.HasValue) {
                    key.SetValue(name, Convert.ToString(value.Value, CultureInfo.InvariantCulture));
                } else {
                    key.DeleteValue(name, false);
                }
            }
        }
    }
}
