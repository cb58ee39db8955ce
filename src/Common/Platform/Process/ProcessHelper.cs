/*
 * Starts external processes and waits for them. LaunchProcess runs an executable directly, without
 * the shell, and when asked polls it until exit through WaitForProcessExit, which lets a
 * caller-supplied delegate cut the wait short. LaunchBrowser opens a URL with the browser found by
 * EnvironmentEx.GetDefaultBrowser.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using PellaLor.Common.Platform;

namespace PellaLor.Common.Platform.Process
{
    [ComVisible(false)]
    public static class ProcessHelper
    {
        /// <summary>
        /// Polls in 100 ms steps, so a stop request is noticed within about that long. The delegate
        /// is asked only after a poll that timed out, and a null delegate means waiting until exit.
        /// </summary>
        public static void WaitForProcessExit(System.Diagnostics.Process process, Func<bool> shouldStopMonitoringDelegate)
        {
            bool needWaitStatusCheck = true;
            while (needWaitStatusCheck)
            {
                needWaitStatusCheck = !process.WaitForExit(100);
                if (shouldStopMonitoringDelegate != null && needWaitStatusCheck && shouldStopMonitoringDelegate())
                {
                    return;
                }
            } //while (needWaitStatusCheck)
        }

        public static bool LaunchBrowser(string url)
        {
            // Only the default browser is launched, with the URL as its argument; the URL is not
            // quoted or escaped here. Returns false when no browser was found. The path loses the quotes
            // GetDefaultBrowser puts around it: FileName is one file name already (Mono quotes it again).
            string browserPath = EnvironmentEx.GetDefaultBrowser();
            if (!string.IsNullOrEmpty(browserPath))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
                {
                    FileName = browserPath.Trim('"'),
                    Arguments = url
                });
                return true;
            }
            return false;
        }

        public static int LaunchProcess(string path, bool waitForExit, ProcessWindowStyle windowStyle)
        {
            return LaunchProcess(path, null, waitForExit, windowStyle);
        }

        public static int LaunchProcess(string path, string args, bool waitForExit, ProcessWindowStyle windowStyle)
        {
            return LaunchProcess(path, args, waitForExit, windowStyle, null);
        }

        /// <summary>
        /// Returns 0 unless waitForExit is true and the exit code is read, so 0 is also returned
        /// when not waiting and when monitoring was stopped.
        /// </summary>
        public static int LaunchProcess(string path, string args, bool waitForExit, ProcessWindowStyle windowStyle, Func<bool> shouldStopMonitoringForExitDelegate)
        {
            int retVal = 0;

            // Disposing the Process releases its handle but does not end the child, so a process
            // still running when monitoring stops keeps running.
            using (System.Diagnostics.Process execution = new System.Diagnostics.Process())
            {
                ProcessStartInfo commandStartInfoEx = new ProcessStartInfo();
                commandStartInfoEx.FileName = path;
                commandStartInfoEx.Arguments = args;
                commandStartInfoEx.CreateNoWindow = true;
                // With the shell off, path must name an executable file, not a document or URL.
                commandStartInfoEx.UseShellExecute = false;
                commandStartInfoEx.WindowStyle = windowStyle;
                execution.EnableRaisingEvents = false;
                execution.StartInfo = commandStartInfoEx;
                execution.Start();
                if (waitForExit)
                {
                    WaitForProcessExit(execution, shouldStopMonitoringForExitDelegate);
                    // The delegate is asked again; when it now says stop, ExitCode is not read,
                    // since reading it from a process that has not exited throws
                    // InvalidOperationException.
                    if (shouldStopMonitoringForExitDelegate == null || !shouldStopMonitoringForExitDelegate())
                    {
                        retVal = execution.ExitCode;
                    }
                }
                commandStartInfoEx = null;
            }
            return retVal;
        }
    }
}
