/*
 * Calling EnsureClassInclusion hands new instances of the sender and language filter
 * administration classes and of an AlternativeParser<char,string> to the common library's method
 * of the same name. Those calls sit behind a flag that is initialized to true.
 */
using PellaLor.Exchange.Toolbar.Outlook;
using PellaLor.Common.Policy.Filter.Sender.Toolbar.Outlook;
using PellaLor.Common.Policy.Filter.Language.Toolbar.Outlook;
using PellaLor.Common.Parser.Spart.Parsers.Composite;
using System.Runtime.InteropServices;
using PellaLor.Common;

namespace PellaLor.Exchange.Toolbar.Outlook
{
    [ComVisible(false)]
    internal static class MonoLinker_EnsureIncludeManager
    {
		/// <summary>
		/// Starts as true and is only ever assigned true, so the guarded block below is compiled in
		/// but skipped on every call.
		/// </summary>
		private static bool _hasRun = true;
		
        internal static void EnsureClassInclusion()
        {
			// Kind of trick. The body never runs, but the references
			// keep these classes on the distributed target.
			if (!_hasRun)
			{
	            PellaLor.Common.MonoLinker_EnsureIncludeManager.EnsureClassInclusion(new SenderFilterOutlookAdministration());
	            PellaLor.Common.MonoLinker_EnsureIncludeManager.EnsureClassInclusion(new LanguageFilterOutlookAdministration());
				PellaLor.Common.MonoLinker_EnsureIncludeManager.EnsureClassInclusion(new AlternativeParser<char,string>(null,null));

			    _hasRun = true;
			}
        }
    }
}
