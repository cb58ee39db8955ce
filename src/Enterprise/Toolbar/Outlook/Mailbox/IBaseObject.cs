/*
 * Disposable mailbox object that can report whether it is still valid.
 */
using System;

namespace PellaLor.Enterprise.Toolbar.Outlook.Mailbox
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public interface IBaseObject : IDisposable
	{
		bool IsValidObject { get; }
	}
}
