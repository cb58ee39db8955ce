/*
 * Writes trace events as single log entries built from a timestamp, the event type name and the
 * message, handing each entry to a FileLogger. The constructor splits the configured file name
 * into directory and base name for that logger. Both TraceEvent overloads and Write end in
 * WriteLine, so every output path goes through the same logger. Dispose releases the logger once
 * and clears the field.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using PellaLor.Common.IO;

namespace PellaLor.Common.Diagnostics
{
    /// <summary>
    ///     Will write trace events to a tab-delimited file.
    /// </summary>
    [ComVisible(false)]
    public sealed class PellaLorTextWriterTraceListener : TraceListener
    {
        private FileLogger _fileLogger;

        public PellaLorTextWriterTraceListener(string filename, int retentionDays)
            : base(filename)
        {
            // The extension is dropped here; only the directory and the bare name reach
            // FileLogger, together with the retention days.
            string path = System.IO.Path.GetDirectoryName(filename);
            string name = System.IO.Path.GetFileNameWithoutExtension(filename);
            _fileLogger = new FileLogger(path, name, retentionDays);
        }

        // ReSharper disable RedundantOverridenMember

        public override void TraceEvent(TraceEventCache eventCache,
                                        string source,
                                        TraceEventType eventType,
                                        int id,
                                        string format,
                                        params object[] args)
        {
            // With no Filter set, every event is written. The two trailing nulls are the single
            // data object and the data array, which this overload never carries.
            if ((Filter == null) ||
                Filter.ShouldTrace(eventCache, source, eventType, id, format, args, null, null))
            {
                // The source and the id are not written. string.Format runs only when arguments
                // exist, so a message containing braces but no arguments is written as-is instead
                // of throwing FormatException.
                WriteLine(Functions.StringJoin("\t",
                                               Conversion.ToStringWithMilliseconds(DateTime.Now),
                                               Enum.GetName(typeof (TraceEventType), eventType),
                                               (args == null) || (args.Length == 0) ? format : string.Format(format, args))
                    );
            }
        }

        public override void TraceEvent(TraceEventCache eventCache,
                                        string source,
                                        TraceEventType eventType,
                                        int id,
                                        string message)
        {
            // Passing null arguments makes the overload above write the message unformatted.
            TraceEvent(eventCache, source, eventType, id, message, null);
        }

        public override void WriteLine(string message)
        {
            _fileLogger.LogData(message);
        }

        public override void Write(string message)
        {
            // Each Write call becomes its own entry, so partial writes are not joined into one
            // line.
            WriteLine(message);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_fileLogger != null)
                {
                    _fileLogger.Dispose();
                    // Clearing the field makes a second Dispose call skip the logger.
                    _fileLogger = null;
                }
            }
            base.Dispose(disposing);
        }

        // ReSharper restore RedundantOverridenMember
    }
}
