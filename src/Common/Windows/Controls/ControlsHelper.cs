using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PellaLor.Common.Windows.Controls
{
	[ComVisible(false)]
	public static class ControlsHelper
	{
		/// <summary>
		/// Runs the action on the thread that owns the control: through Invoke when called from
		/// another thread, directly otherwise. Invoke waits until the action has run.
		/// </summary>
		public static void SyncInvoke(this Control control, Action action)
		{
			if (control.InvokeRequired)
			{
				control.Invoke(action);
			}
			else
			{
				action();
			}
		}
	}
}
