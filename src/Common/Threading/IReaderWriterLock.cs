/*
 * Reader/writer lock contract with separate acquire and release calls for each lock kind.
 * ReaderWriterLockTypeEnum names the two kinds, and IsDisposed reports whether the lock has been
 * disposed.
 */
using System;

namespace PellaLor.Common.Threading
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public interface IReaderWriterLock : IDisposable
	{
		void AcquireReaderLock();
		
		void AcquireWriterLock();
		
		void ReleaseReaderLock();
		
		void ReleaseWriterLock();
		
		bool IsDisposed { get; }
	}
	
	[System.Runtime.InteropServices.ComVisible(false)]
	public enum ReaderWriterLockTypeEnum : byte
	{
		ReaderLock = 1,
		WriterLock = 2
	}
}
