/*
 * Implements the reader-writer lock interface with one Monitor on a private object, so a thread
 * may re-enter it as Monitor allows. Disposal only sets the flag that IsDisposed returns and does
 * not touch the monitor. ReaderWriterLockManager checks that flag before acquiring or releasing.
 */
using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Threading
{
	// This lock implementation makes no difference between
	// reader-lock and writer-lock, it just leverages on the
	// Monitor lock
	[ComVisible(false)]
	public sealed class MonitorReaderWriterLock : IDisposable, IReaderWriterLock
	{
		private bool _isDisposed;
		private readonly object SyncObject;

		public MonitorReaderWriterLock()
		{
			SyncObject = new object();
		}

		#region IReaderWriterLock Members

		public void AcquireReaderLock()
		{
			System.Threading.Monitor.Enter(SyncObject);
		}

		public void AcquireWriterLock()
		{
			System.Threading.Monitor.Enter(SyncObject);
		}

		public void ReleaseReaderLock()
		{
			// Monitor.Exit throws SynchronizationLockException when the calling thread does not
			// hold the lock, so each release must pair with an acquire on the same thread.
			System.Threading.Monitor.Exit(SyncObject);
		}

		public void ReleaseWriterLock()
		{
			System.Threading.Monitor.Exit(SyncObject);
		}

		#endregion
		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			_isDisposed = true;
		}

		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		#endregion
	}
}
