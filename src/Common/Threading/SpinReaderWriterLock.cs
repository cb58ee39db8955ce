/*
 * Spin-and-sleep lock in which reader and writer requests take the same exclusive flag,
 * _isEntered. Recursion is counted per thread through ReaderWriterLockToken. A thread's first
 * acquire swaps the flag from 0 to 1, and nested acquires only raise its count. The release that
 * brings the count back to zero sets the flag to 0 again.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using PellaLor.Common.Platform;

namespace PellaLor.Common.Threading
{
	[ComVisible(false)]
	public sealed class SpinReaderWriterLock : IDisposable, IReaderWriterLock
	{
		/// <summary>
		/// 0 when free and 1 when held; changed only through Interlocked.CompareExchange.
		/// </summary>
		private int _isEntered;
		private bool _isDisposed;

		public SpinReaderWriterLock()
		{
		}

		~SpinReaderWriterLock()
		{
			Dispose(false);
		}
				
		#region Acquire/Reaelease Implementation

		/// <summary>
		/// Readers are handled as writers, so a thread holding the read lock can also re-enter as
		/// writer, and the reverse.
		/// </summary>
		public bool TryAcquireReaderLock(int millisecondsTimeout)
		{
			return TryAcquireWriterLock(millisecondsTimeout);
		}

		public void AcquireReaderLock()
		{
			// With -1 the call returns only after acquiring, so its result can be dropped.
			this.TryAcquireReaderLock(-1);
		}

		public bool TryAcquireWriterLock(int millisecondsTimeout)
		{
			var lockToken = new ReaderWriterLockToken(this);

			// If current thread already owns the lock, just record recursion
			if (lockToken.WriterLockCount == 0)
			{
				// With -1 no deadline applies; for example, a timeout of 500 gives a deadline 500
				// ms after the current UTC time.
				DateTime breakTime = (millisecondsTimeout == -1 ? DateTime.MaxValue : DateTime.UtcNow.AddMilliseconds(millisecondsTimeout));
				int tries = 0;

				// Reduced the conventional spinwait
				while (Interlocked.CompareExchange(ref _isEntered, 1, 0) != 0)
				{
					// The deadline is checked only after a failed swap, so false may come up to
					// one sleep past it.
					if (millisecondsTimeout == -1 || DateTime.UtcNow < breakTime)
					{
						// For multiprocessors, use both fast and a slow spinning
						// For uniprocessors, just spin fast and slow/sleep alternitively
						if (EnvironmentEx.IsMultiProcessor)
						{
							// On several processors every third failed attempt sleeps a random
							// time drawn with bounds 10 and 30 ms; every other attempt, and every
							// attempt on one processor, yields with Sleep(0).
							if (++tries == 3)
							{
								Thread.Sleep(GlobalRandomNumber.Next(10, 30));
								tries = 0;
								continue;
							}
						}

						Thread.Sleep(0);
					}
					else
					{
						return false;
					}
				}
			}

			// Reached both on the first acquire and on re-entry, so each success must be matched
			// by one release on the same thread.
			lockToken.IncrementWriterLockCount();
			return true;
		}

		public void AcquireWriterLock()
		{
			this.TryAcquireWriterLock(-1);
		}

		public void ReleaseReaderLock()
		{
			this.ReleaseWriterLock(); // No difference from writer lock except for variable name
		}

		public void ReleaseWriterLock()
		{
			var lockToken = new ReaderWriterLockToken(this);

			lockToken.DecrementWriterLockCount();

			// Only the release that brings this thread's count to zero clears the flag, and
			// CompareExchange writes 0 only if the flag is 1.
			if (lockToken.WriterLockCount == 0)
			{
					Interlocked.CompareExchange(ref _isEntered, 0, 1);
			}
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
