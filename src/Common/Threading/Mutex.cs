/*
 * Wraps a named system mutex that is requested at construction, with _owner recording whether this
 * instance holds it. AcquireMutex waits only when this instance is not already the owner, and
 * ReleaseMutex releases only when it is. Dispose releases and then closes the handle.
 */
using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Threading
{
	[ComVisible(false)]
	public sealed class Mutex : IDisposable
	{
		private bool _owner;
		private System.Threading.Mutex _mutex;
		private readonly string _name;

		
		public Mutex(string name)
		{
			_name=name;
			// Initial ownership is granted only when the named mutex is newly created; the out
			// flag reports that, and otherwise AcquireMutex must be called.
			_mutex=new System.Threading.Mutex(true,name,out _owner);
		}

		~Mutex()
		{
			Dispose(false);
		}

		public void AcquireMutex()
		{
			// Default wait is 240000 ms, that is four minutes.
			AcquireMutex(240000);
		}

		public void AcquireMutex(int waittime)
		{
			if (!_owner)
			{
				bool acquired;
				try
				{
					acquired=_mutex.WaitOne(waittime,true);
				}
				catch(System.Threading.AbandonedMutexException)
				{
					// An abandoned mutex is still handed to the waiting thread, so it counts as
					// acquired.
					acquired=true;
				}
				if(!acquired)
				{
					throw new Exception("Could not acquire mutex :: "+_name);
				}
				_owner=true;
			}
		}

		public void ReleaseMutex()
		{
			if(_owner && _mutex!=null)
			{
				_mutex.ReleaseMutex();
				_owner=false;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// Release happens only on an explicit Dispose; on the finalizer path only the handle
			// is closed.
			if(disposing)
			{
				this.ReleaseMutex();
			}
			if(_mutex!=null)
			{
				_mutex.Close();
				_mutex=null;
			}
		}
	}
}
