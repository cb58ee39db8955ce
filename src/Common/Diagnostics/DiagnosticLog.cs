/*
 * Builds diagnostic loggers on the QueueProcessor queue: log items are enqueued, and each subclass
 * writes them out in ProcessQueueObject. Dispose stops the queue through the base class, then
 * processes any items still queued on the calling thread before disposing the file logger. Helpers
 * write text to the file logger or to the Windows Event Log, creating the event source when needed
 * and ignoring event-log failures. The file also holds the event source name, a log item base with
 * no serialized data, and a flag-style type enumeration whose & operator maps results back to the
 * named instances.
 */
namespace PellaLor.Common.Diagnostics
{
    using System;
    using System.Diagnostics;
    using PellaLor.Common.Data;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.IO;
    using PellaLor.Common.Plugin.v1;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Baseclass for a diagnostic publisher/receiver pattern
    /// </summary>
    /// <typeparam name="TLOGITEM"></typeparam>
    [ComVisible(false)]
    public abstract class DiagnosticLog<TLOGITEM> : QueueProcessor<TLOGITEM>, IDiagnosticLog
        where TLOGITEM : DiagnosticsLogItem
    {
        /// <summary>
        /// Target of PublishToFile; disposed and cleared at the end of Dispose.
        /// </summary>
        private ILogger _dataLogger;

        /// <summary>
        /// Destroys this instance.
        /// </summary>
        ~DiagnosticLog()
        {
            this.Dispose(false);
        }

        #region ISingleton Members

        public virtual SingletonDisposeStrategyEnum DisposeStrategy
        {
            get { return SingletonDisposeStrategyEnum.DisposeAsLast; }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            // The base call stops the worker threads on its first run, so the draining below
            // happens on the disposing thread after the workers have been stopped.
            base.Dispose(disposing);

            try
            {
                // Any exception while draining ends the drain and is ignored, so disposal still
                // reaches the file logger.
                while (this.Count != 0)
                {
                    TLOGITEM logItem = this._enqueued.Dequeue();
                    if (logItem != null)
                    {
                        ProcessQueueObject(ref logItem);
                    }
                }
            }
            catch (Exception)
            {
            }

            if (_dataLogger != null)
            {
                _dataLogger.Dispose();
                _dataLogger = null;
            }
        }

        protected virtual void PublishToFile(string message)
        {
            this._dataLogger.LogData(message);
        }

        /// <summary>
        /// EventLog.SourceExists and CreateEventSource can throw, for example without the rights to
        /// read every log or to register a source; such failures are ignored and the write is still
        /// attempted.
        /// </summary>
        protected static void EnsureEventLogSource(string eventSource)
        {
            try
            {
                if (!EventLog.SourceExists(eventSource))
                {
                    EventLog.CreateEventSource(eventSource, "Application");
                }
            }
            catch
            {
            }
        }

        protected virtual void PublishToEventLog(string message, string eventSource, EventLogEntryType entryType,
                                                 short eventId, short category)
        {
            EnsureEventLogSource(eventSource);

            try
            {
                EventLog.WriteEntry(eventSource, message, entryType, eventId, category);
            }
            catch
            {
            }
        }
    }

    [ComVisible(false)]
    public static class DiagnosticsLogEventSource
    {
        /// <summary>
        /// Read once when the class is first used; the field is public and writable.
        /// </summary>
        public static string EventSource = WhitelabelConfiguration.EventSource;
    }

    [ComVisible(false)]
    public class DiagnosticsLogItem : IO.Serialization.FastSerializableObject
    {
        protected DiagnosticsLogItem()
        {
        }

        public override void SerializeObjectData(IO.Serialization.SerializationWriter writer)
        {
        }

        public override void DeserializeObjectData(IO.Serialization.SerializationReader reader)
        {
        }
    }

    [ComVisible(false)]
    public class DiagnosticsLogTypeEnum : UIntEnum
    {
        protected DiagnosticsLogTypeEnum(UInt32 value, string description)
            : base(value, description)
        {
        }

        public static readonly DiagnosticsLogTypeEnum adUnspecified = new DiagnosticsLogTypeEnum(0, "adUnspecified");
        public static readonly DiagnosticsLogTypeEnum adDisabled = new DiagnosticsLogTypeEnum(0x0002, "adDisabled");
        public static readonly DiagnosticsLogTypeEnum adWebSend = new DiagnosticsLogTypeEnum(0x0004, "adWebSend");
        public static readonly DiagnosticsLogTypeEnum adFile = new DiagnosticsLogTypeEnum(0x0008, "adFile");
        public static readonly DiagnosticsLogTypeEnum adEventLog = new DiagnosticsLogTypeEnum(0x0010, "adEventLog");
        public static readonly DiagnosticsLogTypeEnum adAutoDelete = new DiagnosticsLogTypeEnum(0x0020, "adAutoDelete");

        /// <summary>
        /// Works on the raw bits and maps the result back: a value holding 0x0018 (file and event
        /// log) &amp; adFile gives 8, which returns the shared adFile instance.
        /// </summary>
        public static DiagnosticsLogTypeEnum operator &(DiagnosticsLogTypeEnum a, DiagnosticsLogTypeEnum b)
        {
            return ResolveType(a.Value & b.Value);
        }

        protected static DiagnosticsLogTypeEnum ResolveType(uint a)
        {
            switch (a)
            {
                case 0:
                    return adUnspecified;
                case 2:
                    return adDisabled;
                case 4:
                    return adWebSend;
                case 8:
                    return adFile;
                case 16:
                    return adEventLog;
                case 32:
                    return adAutoDelete;
            }
            // Any other result gets a new instance on each call, described as "Resolved:" plus the
            // number, for example "Resolved:24" for 0x18.
            return new DiagnosticsLogTypeEnum(a, Convert.ToString("Resolved:" + a));
        }
    }
}
