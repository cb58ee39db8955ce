using System;
using System.Reflection;
using System.Runtime.InteropServices;
using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Exchange.Toolbar.Outlook;
using System.Net;

namespace PellaLor.Exchange.Toolbar.Outlook
{
    /// <summary>
    /// This class is a bootstrapper for the OutlookToolbar.
    /// </summary>
    [ComVisible(false)]
    internal sealed class OutlookToolbarBootstrapper
        : IBootstrapper
    {
        internal OutlookToolbarBootstrapper()
            : base()
        {
        }

        /// <summary>
        /// Runs once at startup, before any other code in the add-in issues web requests.
        /// </summary>
        public void RunBootstrapper()
        {
            // Disable Expect-100-Continue on all HTTP requests. This must be done 
            // before any call to HttpWebRequest is made.
            try
            {
                // Setting this property globally can throw in restricted hosts. The empty catch
                // keeps startup going, and requests then keep the default header behaviour.
                ServicePointManager.Expect100Continue = false;
            }
            catch { }

            // Every pattern below redirects to this assembly's full name. Any reference to one of
            // the listed library names, at any version, therefore binds to the executing assembly.
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The pattern is anchored at the start and matches "Name, Version=" followed by digits
            // and dots. "PellaLor.Common" therefore does not match "PellaLor.Common.Windows,
            // Version=...", because the comma must follow the name directly.
            AssemblyLoader.AssemblyBindingRedirectInfo.Add(new AssemblyBindingRedirectInformation("^(PellaLor.Common, Version=[0-9.]+.*)", assembly.FullName));
            AssemblyLoader.AssemblyBindingRedirectInfo.Add(new AssemblyBindingRedirectInformation("^(PellaLor.Common.Windows, Version=[0-9.]+.*)", assembly.FullName));
            AssemblyLoader.AssemblyBindingRedirectInfo.Add(new AssemblyBindingRedirectInformation("^(PellaLor.Common.Resources, Version=[0-9.]+.*)", assembly.FullName));
            AssemblyLoader.AssemblyBindingRedirectInfo.Add(new AssemblyBindingRedirectInformation("^(PellaLor.Common.Web, Version=[0-9.]+.*)", assembly.FullName));
			AssemblyLoader.AssemblyBindingRedirectInfo.Add(new AssemblyBindingRedirectInformation("^(PellaLor.Common.Core, Version=[0-9.]+.*)", assembly.FullName));

			AssemblyLoader.AssemblyBindingRedirectInfo.Add(new AssemblyBindingRedirectInformation("^(PellaLor.Common.Policy.Filter, Version=[0-9.]+.*)", assembly.FullName));
			
            AssemblyLoader.AssemblyBindingRedirectInfo.Add(new AssemblyBindingRedirectInformation("^(PellaLor.Exchange.Toolbar.Outlook, Version=[0-9.]+.*)", assembly.FullName));
        }
    }
}
