/*
 * Routes exceptions from static Publish calls to one shared logger held in _instance, which must
 * be assigned before any Publish call because Instance throws InvalidOperationException otherwise;
 * Enabled lets callers check first. Every Publish overload ends in PublishInternal with the
 * calling assembly's name, and message-only calls are wrapped in a new Exception. PublishInternal
 * filters by the disabled flag and level threshold, then enqueues an ExceptionLogItem with an
 * optional captured call stack. The queue worker calls ProcessQueueObject, which turns the item
 * into text and writes it to the file and/or event log according to _logTypes, with Fatal items
 * going to both.
 */
namespace PellaLor.Common.Diagnostics
{
    using System;
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using PellaLor.Common.IO.Serialization;

    /// <summary>
    /// Exception report object
    /// </summary>
    [ComVisible(false)]
    public abstract class ExceptionLog : DiagnosticLog<ExceptionLog.ExceptionLogItem>
    {
        /// <summary>
        /// Flags from DiagnosticsLogTypeEnum: adDisabled suppresses non-Fatal items, while adFile
        /// and adEventLog choose the outputs.
        /// </summary>
        protected DiagnosticsLogTypeEnum _logTypes;
        /// <summary>
        /// Threshold compared against each item's level in PublishInternal.
        /// </summary>
        protected ExceptionLevelEnum _logLevel;
        protected bool _loggingEnabled;
        protected static ExceptionLog _instance;

            
        protected static ExceptionLog Instance
        {
            get
            {
                if (_instance == null)
                {
                    throw new InvalidOperationException("The exception log has not been initialized.");
                }
                return _instance;
            }
        }

        /// <summary>
        /// Unlike Instance, this never throws; it is false when no logger is assigned or logging is
        /// turned off.
        /// </summary>
        public static bool Enabled
        {
            get { return (_instance != null) && _instance._loggingEnabled; }
        }

        #region Statics

        /// <summary>
        /// Publishes a message with the given severity, optionally including the extended callstack.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="logLevel">The log level.</param>
        /// <param name="includeExtendedCallstack">if set to <c>true</c> [include extended callstack].</param>
        public static void Publish(string message, ExceptionLevelEnum logLevel, bool includeExtendedCallstack)
        {
            // The wrapping exception is never thrown, so it has no StackTrace of its own; the
            // extended call stack is what records where the message came from.
            Publish(new Exception(message), logLevel, includeExtendedCallstack);
        }

        public static void Publish(Exception pException)
        {
            Publish(pException, true);
        }

        /// <summary>
        /// Publishes the specified exception.
        /// </summary>
        /// <param name="pException">The exception.</param>
        /// <param name="includeExtededCallstack">if set to <c>true</c> [include extededcallstack].</param>
        public static void Publish(Exception pException, bool includeExtededCallstack)
        {
            // Level Any and no additional info; GetCallingAssembly names the assembly of the
            // method that called this overload.
            Instance.PublishInternal(pException, ExceptionLevelEnum.Any, null,
                                     Assembly.GetCallingAssembly().GetName().Name, includeExtededCallstack);
        }

        public static void Publish(Exception pException, ExceptionLevelEnum logLevel)
        {
            Publish(pException, logLevel, true);
        }

        /// <summary>
        /// Publishes the specified exception.
        /// </summary>
        /// <param name="pException">The exception.</param>
        /// <param name="logLevel">The log level.</param>
        /// <param name="includeExtededCallstack">if set to <c>true</c> [include extededcallstack].</param>
        public static void Publish(Exception pException, ExceptionLevelEnum logLevel, bool includeExtededCallstack)
        {
            Instance.PublishInternal(pException, logLevel, null, Assembly.GetCallingAssembly().GetName().Name,
                                     includeExtededCallstack);
        }

        #endregion

        #region Instance Members

        private void PublishInternal(Exception pException, ExceptionLevelEnum logLevel,
                                     NameValueCollection additionalInfo, string callingAssembly,
                                     bool includeExtendedCallstack)
        {
            // Fatal items always pass; otherwise a disabled log or a level below the
            // threshold is dropped, with level 0 always passing.
            if (logLevel != ExceptionLevelEnum.Fatal)
            {
                if ((((this._logTypes & DiagnosticsLogTypeEnum.adDisabled) == DiagnosticsLogTypeEnum.adDisabled)) ||
                    ((logLevel < this._logLevel) && (logLevel != 0)))
                {
                    return;
                }
            }

            try
            {
                // StackTrace(2, true) skips two frames, normally PublishInternal and the Publish
                // overload that called it, and records file and line data where symbols are
                // available.
                base.Enqueue(new ExceptionLogItem(pException, logLevel, additionalInfo, callingAssembly,
                                                  includeExtendedCallstack ? new StackTrace(2, true) : null));
            }
            catch (Exception ex)
            {
                // If building the item fails, the exception is still logged without a call stack,
                // followed by the failure itself as a second item.
                base.Enqueue(new ExceptionLogItem(pException, logLevel, additionalInfo, callingAssembly, null));
                base.Enqueue(new ExceptionLogItem(ex, logLevel, additionalInfo, callingAssembly, null));
            }
        }

        #endregion

        #region Helpers

        private static string ConvertExceptionInfoToString(Exception e, NameValueCollection additionalInfo,
                                                           string callingAssembly,
                                                           StackTrace callstack)
        {
            StringBuilder StringBuilder = new StringBuilder(512);

            try
            {
                // Writes a header line followed by the tab-indented message, for example "<time>:
                // ArgumentException in SampleLib." and then a tab and the message on the next
                // line.
                StringBuilder.AppendFormat("{0}: {4} in {1}.{3}\t{2}{3}", Conversion.ToStringWithMilliseconds(DateTime.Now), callingAssembly, e.Message, Environment.NewLine, e.GetType().Name);

                if ((additionalInfo != null) && (additionalInfo.Count > 0))
                {
                    StringBuilder.Append("\tAdditional data:" + Environment.NewLine);
                    foreach (string key in additionalInfo.AllKeys)
                    {
                        try
                        {
                            // A key that fails to format adds a note, and the loop continues with
                            // the next key.
                            StringBuilder.AppendFormat("\t\t{0}={1}{2}", key, additionalInfo[key], Environment.NewLine);
                        }
                        catch
                        {
                            StringBuilder.Append("Failed to add additional keydata");
                        }
                    }
                }

                // Inner exceptions start two tabs deep, with one tab more per nesting level.
                StringBuilder.Append(ConvertChildExceptions(e.InnerException, 2));

                if (!string.IsNullOrEmpty(e.StackTrace))
                {
                    StringBuilder.Append(Environment.NewLine);
                    StringBuilder.Append(e.StackTrace);
                }
                StringBuilder.Append(Environment.NewLine);
                if (callstack != null)
                {
                    StringBuilder.Append("\tCallStack:").Append(Environment.NewLine).Append(callstack.ToString()).Append(
                        Environment.NewLine);
                }
            }
            catch (Exception ex)
            {
                // Formatting errors are appended instead of thrown, so whatever text was built is
                // still logged.
                StringBuilder.Append("Internal Errror :" + ex);
            }

            return StringBuilder.ToString();
        }

        private static string ConvertChildExceptions(Exception e, int level)
        {
            if (e != null)
            {
                string lineOffset = new string('\t', level);
                // Replaces the three-space indent of stack frame lines with this level's tabs,
                // then recurses into the next inner exception; for example, level 2 indents by two
                // tabs and its inner exception by three.
                return lineOffset + e.Message + Environment.NewLine +
                       ((e.StackTrace != null)
                            ? e.StackTrace.Replace("   ", lineOffset)
                            : string.Empty) + Environment.NewLine +
                       ((e.InnerException != null)
                            ? ConvertChildExceptions(e.InnerException, level + 1)
                            : string.Empty);
            }
            return string.Empty;
        }

        #endregion

        /// <summary>
        /// Called by the queue deamon for each item, that needs to get processed
        /// </summary>
        /// <param name="logItem"></param>
        protected override void ProcessQueueObject(ref ExceptionLogItem logItem)
        {
            string msg = ConvertExceptionInfoToString(logItem.pException, logItem.AdditionalInfo, logItem.CallingAssembly,
                                                      logItem.CallStack);

            // Fatal items are written to the file even when adFile is not set.
            if ((logItem.LogLevel == ExceptionLevelEnum.Fatal) ||
                ((this._logTypes & DiagnosticsLogTypeEnum.adFile) == DiagnosticsLogTypeEnum.adFile))
            {
                base.PublishToFile(msg);
            }

            // Likewise, Fatal items always go to the event log under the configured source.
            if ((logItem.LogLevel == ExceptionLevelEnum.Fatal) ||
                ((this._logTypes & DiagnosticsLogTypeEnum.adEventLog) == DiagnosticsLogTypeEnum.adEventLog))
            {
                base.PublishToEventLog(msg, DiagnosticsLogEventSource.EventSource, EventLogEntryType.Error, 0, 0);
            }
            // Clears the caller's reference through ref once the item is written.
            logItem = null;
        }

        /// <summary>
        /// Contains specialized informations about the exception that should be logged
        /// </summary>
        [ComVisible(false)]
        public sealed class ExceptionLogItem : DiagnosticsLogItem
        {
            /// <summary>
            /// Holds the data of one Publish call, read by ProcessQueueObject on the queue thread.
            /// </summary>
            internal readonly Exception pException;
            internal readonly ExceptionLevelEnum LogLevel;
            internal readonly NameValueCollection AdditionalInfo;
            internal readonly StackTrace CallStack;
            internal readonly string CallingAssembly;

            public ExceptionLogItem(Exception exception, ExceptionLevelEnum logLevel, NameValueCollection additionalInfo,
                                    string callingAssembly, StackTrace callstack)
            {
                this.pException = exception;
                this.LogLevel = logLevel;
                this.AdditionalInfo = additionalInfo;
                this.CallingAssembly = callingAssembly;
                this.CallStack = callstack;
            }
        }
    }
}
