/*
 * Struct meant for a using block: the constructor takes a reader or writer lock on the given
 * object, and Dispose releases the same kind. A null or already disposed lock is neither acquired
 * nor released.
 */
using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Threading
{
	[ComVisible(false)]
	public struct ReaderWriterLockManager : IDisposable
	{
		private IReaderWriterLock _lockObject;
		private readonly ReaderWriterLockTypeEnum _type;

		public ReaderWriterLockManager(IReaderWriterLock lockObject, ReaderWriterLockTypeEnum type)
		{
			_lockObject = lockObject;
			_type = type;

			if (lockObject != null && !lockObject.IsDisposed)
			{
				// Any type value other than ReaderLock takes the writer lock.
				if (_type == ReaderWriterLockTypeEnum.ReaderLock)
				{
					_lockObject.AcquireReaderLock();
				}
				else
				{
					_lockObject.AcquireWriterLock();
				}
			}
		}

		public void Dispose()
		{
			if (_lockObject != null)
			{
				if (!_lockObject.IsDisposed)
				{
					if (_type == ReaderWriterLockTypeEnum.ReaderLock)
					{
						_lockObject.ReleaseReaderLock();
					}
					else
					{
						_lockObject.ReleaseWriterLock();
					}
				}
				// Clearing the field makes a second Dispose on this copy do nothing; other copies
				// of the struct keep their own reference.
				_lockObject = null;
			}
		}
	}
}
