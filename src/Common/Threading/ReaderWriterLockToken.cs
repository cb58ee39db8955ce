/*
 * Keeps per-thread recursion counts for lock objects. Each thread has its own map from a lock to a
 * two-slot counter array. Every token built for that lock on the same thread shares the array, so
 * an increment through one token is seen by later tokens. SpinReaderWriterLock creates a token on
 * each acquire and release to read and change its count.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Threading
{
	[ComVisible(false)]
	internal struct ReaderWriterLockToken
	{
		/// <summary>
		/// ThreadStatic fields start null or zero on every thread, which is why the map is created
		/// lazily in the constructor.
		/// </summary>
		[ThreadStatic]
		private static Dictionary<IReaderWriterLock, uint[]> _localThreadLockMap;
		
		[ThreadStatic]
		private static uint _counter;
		
		private readonly uint[] _lockCounter;

		internal ReaderWriterLockToken(IReaderWriterLock syncObject)
		{
			if (_localThreadLockMap == null)
			{
				_localThreadLockMap = new Dictionary<IReaderWriterLock, uint[]>();
				_counter = 0;
			}

			if (_localThreadLockMap.TryGetValue(syncObject, out _lockCounter))
			{
				// On every 50th lookup of an existing entry on this thread, entries whose lock
				// reports IsDisposed are removed; keys are collected first because a dictionary
				// cannot change while it is enumerated.
				if (++_counter == 50) // Opportunistic pruning of obsolete lock objects against memory "leaks" in case of various IReaderWriterLock wrapper
				{
					List<IReaderWriterLock> _priginalKeys = null;

					foreach(KeyValuePair<IReaderWriterLock, uint[]> pair in _localThreadLockMap)
					{
						if (pair.Key.IsDisposed)
						{
							if (_priginalKeys == null)
							{
								_priginalKeys = new List<IReaderWriterLock>();
							}

							_priginalKeys.Add(pair.Key);
						}
					}

					if (_priginalKeys != null)
					{
						foreach (var originalKey in _priginalKeys)
						{
							_localThreadLockMap.Remove(originalKey);
						}

						_priginalKeys = null;
					}

					_counter = 0;
				}
			}
			else
			{
				// Slot 1 holds the writer count that the members below read and change.
				_lockCounter = new uint[2];
				_localThreadLockMap.Add(syncObject, _lockCounter);
			}
		}

		internal uint WriterLockCount
		{
			get { return _lockCounter[1]; }
		}

		internal void IncrementWriterLockCount()
		{
			++_lockCounter[1];
		}

		internal void DecrementWriterLockCount()
		{
			--_lockCounter[1];
		}
	}
}
