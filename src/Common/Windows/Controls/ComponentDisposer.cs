using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Windows.Controls
{
	/// <summary>
	/// A component that hands its disposal on to a callback, so a form or control can run its own
	/// clean-up when its container is disposed.
	/// </summary>
	[ComVisible(false)]
	public class ComponentDisposer : Component
	{
		private readonly Action<bool> _onDispose;

		public ComponentDisposer(Action<bool> onDispose)
		{
			_onDispose = onDispose;
		}

		protected override void Dispose(bool disposing)
		{
			if (_onDispose != null)
			{
				_onDispose(disposing);
			}
			base.Dispose(disposing);
		}
	}
}
