using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace PellaLor.Common.IO
{
    /// <summary>
    /// Assists with loading assemblies and setting up binding redirection.
    /// </summary>
    [ComVisible(false)]
    public sealed class AssemblyLoader
    {
        private static readonly List<AssemblyBindingRedirectInformation> _assemblyBindingRedirectInfo;

        static AssemblyLoader()
        {
            _assemblyBindingRedirectInfo = new List<AssemblyBindingRedirectInformation>();
            // The handler is attached once per domain, the first time this type is used.
            AppDomain.CurrentDomain.AssemblyResolve += AssemblyInspectorDomain_AssemblyResolve;
        }

        /// <summary>
        ///     Initializes the binding information.
        /// </summary>
        /// <param name="installationPath">
        ///     Path for searching installation and its sub directories
        ///     for assemblies.
        /// </param>
        public static void Initialize(string installationPath)
        {
            var mCleanRegex = new Regex(@"(.*?), Version=[0-9.]+(.*)");

            // Rebuilds the list from scratch, so calling again replaces older redirects.
            AssemblyBindingRedirectInfo.Clear();

            // Search these paths for assemblies
            var paths = new List<string>();
            paths.Add(installationPath);
            // Only the install path and its direct subdirectories are scanned; deeper levels are
            // not.
            foreach (string dir in Directory.GetDirectories(installationPath))
            {
                paths.Add(dir);
            }

            Match m;
            foreach (string asm in AssemblyInspector.GetAllAssemblies(paths.ToArray()))
            {
                // Clean-out version info
                m = mCleanRegex.Match(asm);

                if (m.Success)
                {
                    // Use full name without version declaration
                    AssemblyBindingRedirectInfo.Add(
                        new AssemblyBindingRedirectInformation(
                            @"^(" + m.Groups[1].Value + @", Version=[0-9.]+.*)",
                            asm));
                }
            }
        }

        /// <summary>
        ///     Gets an assembly from file, using path.
        /// </summary>
        /// <param name="assemblyPath">Path and filename of dll to load.</param>
        /// <returns>Loaded assembly.</returns>
        public static Assembly GetAssembly(string assemblyPath)
        {
            Assembly assembly = null;
            try
            {
                // Tried first as a display name; a file path normally falls through to LoadFrom,
                // whose exceptions reach the caller.
                assembly = Assembly.Load(assemblyPath);
            }
            catch
            {
                assembly = Assembly.LoadFrom(assemblyPath);
            }
            return assembly;
        }

        /// <summary>
        ///     Gets the assembly binding redirect information.
        /// </summary>
        public static List<AssemblyBindingRedirectInformation> AssemblyBindingRedirectInfo
        {
            get { return _assemblyBindingRedirectInfo; }
        }

        /// <summary>
        ///     Handles AssemblyInspectorDomain.AssemblyResolve
        /// </summary>
        /// <param name="sender">The object being queried.</param>
        /// <param name="args">The event.</param>
        /// <returns></returns>
        private static Assembly AssemblyInspectorDomain_AssemblyResolve(object sender,
                                                                        ResolveEventArgs args)
        {
            // NOTE: A bug is reported in CLR V1.1 where inspection isolated AppDomain
            // AssemblyResolve doesn't execute in right AppDomain (3084).

            // GetAllAssemblies - return a list of loaded assemblies
            Assembly[] loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            int assCount = loadedAssemblies.Length;
            Assembly mAssembly;

            // First search all assemblies loaded
            for (int x = 0; x != assCount; x++)
            {
                mAssembly = loadedAssemblies[x];

                // If assembly has a full match return it as a match
                if (args.Name == mAssembly.FullName)
                {
                    return mAssembly;
                }
            }

            // References is a list of assemblies which should
            // should bind with current assembly reference.

            // We check up against a list because in a redirect situation
            // we still want to match up on the reference match.
            // The reference match tells us the currently used version -
            // the version redirected from.
            var refs = AssemblyBindingRedirectInfo;
            for (int i = 0, is_ = refs.Count; i != is_; i++)
            {
                // Get next reference
                AssemblyBindingRedirectInformation next = refs[i];

                // Check if matches assembly match rule
                var rx = new Regex(next.AssemblySearchString);

                if (rx.Match(args.Name).Success)
                {
                    // Search loaded assemblies for redirected assembly rule
                    var cx = new Regex(next.AssemblyRedirectName);
                    for (int x = 0; x != assCount; x++)
                    {
                        mAssembly = loadedAssemblies[x];

                        // If match, return assembly match
                        if (cx.Match(mAssembly.FullName).Success)
                        {
                            // Only already loaded assemblies are returned; nothing is loaded from
                            // disk, so an unloaded target resolves to null.
                            return mAssembly;
                        }
                    }
                }
            }

            // Never found a match, return null
            return null;
        }
    }
}
