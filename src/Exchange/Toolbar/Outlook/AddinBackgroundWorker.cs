/*
 * Runs two loops for the Outlook add-in, each on its own background thread. The first loop
 * periodically asks the add-in module to synchronize settings. The second loop periodically checks
 * for updates and tells the module when one is available. Each loop sleeps by waiting on its own
 * ManualResetEvent, so setting that event both ends the wait early and stops the loop. Each Begin
 * method first calls its matching End method, which signals the event, joins the thread for up to
 * ten seconds, then aborts it; Dispose calls both End methods.
 */
using System;
using System.Diagnostics;
using System.Threading;

using PellaLor.Exchange.Plugin.v1.Client.Service;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Threading;
using PellaLor.Exchange.Toolbar.Outlook.Update;

namespace PellaLor.Exchange.Toolbar.Outlook
{
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	internal sealed class AddinBackgroundWorker : ExDisposable, ISingleton
	{
		#region Constants
		/// <summary>
		/// 180*60*1000 is 10,800,000 ms, which is three hours. The settings loop uses it whenever
		/// the toolbar is not enabled for the current user.
		/// </summary>
		private const int SYNCHRONIZE_INTERVAL_MILLISECONDS_WHEN_DISABLED = 180*60*1000;
		
		/// <summary>
		/// The same three hours is the default wait before each update check.
		/// </summary>
		private const int UPDATECHECK_INTERVAL_MILLISECONDS = 180*60*1000;
		#endregion

		#region Private attributes
		private readonly AddinModule _addinModule;
		
		private Thread _thrSettingsSynchronizeWorker;
	
		private ManualResetEvent _evtEndSettingsSynchronizeThread;

		private Thread _thrUpdateWorker;

		private ManualResetEvent _evtEndUpdateWorkerThread;
		#endregion

		#region Constructor and destructor
		private AddinBackgroundWorker ()
		{
		}

		internal AddinBackgroundWorker( AddinModule addinModule ) : base( false )
		{
			_addinModule = addinModule;
		}
		#endregion

		#region Settings synchronization
	
		#region Startup & Shutdown

		internal void BeginSettingsSynchronizationHandling()
		{
			// Stopping any running thread first means a repeated call replaces the loop instead of
			// adding a second one, and re-reads the configured interval.
			EndSettingsSynchronizationHandling();
			
			if( AddinConfiguration.SynchronizationInterval != ToolbarClientSynchronizationTypeEnum.NeverSynchronize )
			{
				_evtEndSettingsSynchronizeThread = new ManualResetEvent( false );
				_thrSettingsSynchronizeWorker = new Thread( DoSettingsSynchronizeWork );
				_thrSettingsSynchronizeWorker.IsBackground = true;
				_thrSettingsSynchronizeWorker.Start();
			}
		}

		internal void EndSettingsSynchronizationHandling()
		{
			if( _thrSettingsSynchronizeWorker != null )
			{
				_evtEndSettingsSynchronizeThread.Set();
				// Join with a timeout of 10,000 ms, which is ten seconds. A thread busy inside a
				// synchronization does not see the event until that call returns, so it is aborted
				// after the timeout.
				if (!_thrSettingsSynchronizeWorker.Join(10000))
				{
					ThreadHelper.AbortThread( _thrSettingsSynchronizeWorker );
				}
				// With the field cleared, a later End call does nothing until Begin starts a new
				// thread.
				_thrSettingsSynchronizeWorker = null;
				
				_evtEndSettingsSynchronizeThread.Close();
				_evtEndSettingsSynchronizeThread = null;
			}
		}
		#endregion

		#region Thread functions
		private void DoSettingsSynchronizeWork()
		{
			try
			{
				for( ; ; )
				{
					int syncDelay;
					
					// verify if toolbar is enabled
					SettingsManager settingsManager = ObjectContainer.ResolveSingleton<SettingsManager>( true );

					string currentUser = settingsManager.CurrentSmtpAddress;

					// Only TriState.True counts as enabled; any other state falls through to the
					// three-hour delay.
					if( _addinModule.GetToolbarEnabledState( currentUser ) == TriState.True )
					{
						switch( AddinConfiguration.SynchronizationInterval )
						{
							case ToolbarClientSynchronizationTypeEnum.NeverSynchronize:
								// Returning ends the thread but leaves the field set, so End still
								// joins it, and the join finishes at once.
								return;
							case ToolbarClientSynchronizationTypeEnum.Every_10_Minutes:
								// For example, 600*1000 is 600,000 ms, which is ten minutes.
								syncDelay = 600*1000;
								break;
							case ToolbarClientSynchronizationTypeEnum.Every_20_Minutes:
								syncDelay = 1200*1000;
								break;
							case ToolbarClientSynchronizationTypeEnum.Every_30_Minutes:
								syncDelay = 1800*1000;
								break;
							case ToolbarClientSynchronizationTypeEnum.Every_Hour:
								syncDelay = 3600*1000;
								break;
							case ToolbarClientSynchronizationTypeEnum.Every_2_Hours:
								syncDelay = 7200*1000;
								break;
							default:
								return;
						}
					}
					else
					{
						syncDelay = SYNCHRONIZE_INTERVAL_MILLISECONDS_WHEN_DISABLED;
					}

					// For a try: the registry value SynchronizationDelaySeconds, when present, replaces the delay.
					syncDelay = Convert.ToInt32( AddinConfiguration.GetConfigurationValue( "SynchronizationDelaySeconds", Convert.ToString( syncDelay / 1000 ) ) ) * 1000;

					// WaitOne returns true only when End has set the event. On timeout it returns
					// false and the loop goes on to synchronize.
					if( _evtEndSettingsSynchronizeThread.WaitOne( syncDelay, false ) )
						break;

					// The setting can change during the wait, so it is checked again before
					// synchronizing.
					if( AddinConfiguration.SynchronizationInterval == ToolbarClientSynchronizationTypeEnum.NeverSynchronize )
						break;

					PerformSettingsSynchronization();
				}
			}
			catch( Exception ex )
			{
				// Any exception ends the loop for good and is only traced; nothing restarts it
				// until Begin is called again.
				TraceManager.TraceSource.TraceEvent(TraceEventType.Error, (int)ExchangeToolbarEventIdEnum.AddinError, "AddinBackgroundWorker.DoSettingsSynchronizeWork ; An error occurred {0}", ex.Message );
			}
		}

		internal void PerformSettingsSynchronization()
		{
			_addinModule.PerformSettingsSynchronization();
		}
		#endregion

		#endregion

		#region Update check

		#region Startup & Shutdown

		internal void BeginUpdateCheckHandling()
		{
			EndUpdateCheckHandling();
			
			if( AddinConfiguration.UpdateType != ToolbarClientUpdateTypeEnum.NeverUpdate )
			{
				_evtEndUpdateWorkerThread = new ManualResetEvent( false );
				_thrUpdateWorker = new Thread( DoUpdateCheckWork );
				_thrUpdateWorker.IsBackground = true;
				_thrUpdateWorker.Start();
			}
		}

		internal void EndUpdateCheckHandling()
		{
			if( _thrUpdateWorker != null )
			{
				_evtEndUpdateWorkerThread.Set();
				if (!_thrUpdateWorker.Join(10000))
				{
					ThreadHelper.AbortThread(_thrUpdateWorker);
				}
				
				_thrUpdateWorker = null;
				
				_evtEndUpdateWorkerThread.Close();
				_evtEndUpdateWorkerThread = null;
			}
		}
		#endregion

		#region Thread functions

		private void DoUpdateCheckWork()
		{
			try
			{
				for( ; ; )
				{
					// The update loop also waits a full interval before its first check. A registry value
					// UpdateCheckInterval (milliseconds) shortens it for a try of the check.
					if( _evtEndUpdateWorkerThread.WaitOne( Convert.ToInt32( AddinConfiguration.GetConfigurationValue( "UpdateCheckInterval", UPDATECHECK_INTERVAL_MILLISECONDS.ToString() ) ), false ) )
						break;

					// The module is notified only when the check itself succeeded and reported an
					// update.
					if (PerformUpdateCheck(true))
					{
						_addinModule.OnUpdateAvailable();
					}
				}
			}
			catch( Exception ex )
			{
				TraceManager.TraceSource.TraceEvent(TraceEventType.Error, (int)ExchangeToolbarEventIdEnum.AddinError, "AddinBackgroundWorker.DoUpdateCheckWork ; An error occurred {0}", ex.Message );
			}
		}
		#endregion
	
		private static bool PerformUpdateCheck(bool isAutoUpdate)
		{
			bool updateAvailable;
			string updateErrorMessage;
			// The toolbar language is passed as an int. A failed check is treated the same as no
			// update.
			if (UpdateManager.CheckForUpdate((int)OutlookHelper.Constants.ToolbarLanguage, isAutoUpdate, null, out updateAvailable, out updateErrorMessage))
			{
				return updateAvailable;
			}
			else
			{
				// No error is reported for auto update
				return false;
			}
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Both loops are signalled and joined here, so each can take up to ten seconds
				// before its thread is aborted.
				EndSettingsSynchronizationHandling();
				EndUpdateCheckHandling();
			}
		}

		#region Implementation of ISingleton
		public SingletonDisposeStrategyEnum DisposeStrategy
		{
			get
			{
				return SingletonDisposeStrategyEnum.Normal;
			}
		}
		#endregion 
	}
}
