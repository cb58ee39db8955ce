/*
 * Aborts a thread and ignores any failure; when Abort throws ThreadStateException, the thread is
 * resumed instead.
 */
using System.Runtime.InteropServices;
using System.Threading;

namespace PellaLor.Common.Threading
{
	[ComVisible(false)]
	public static class ThreadHelper
	{
		public static void AbortThread(Thread thr)
		{
			if (thr != null)
			{
				try
				{
					thr.Abort();
				}
				catch (ThreadStateException)
				{
					thr.Resume();
				}
				catch
				{
					// Nothing
				}
			}
		}
	}
}
