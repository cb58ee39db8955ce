namespace PellaLor.Common.IO {
    using System;
    using System.IO;
    using System.Text;
    using PellaLor.Common.Threading;
    using System.Runtime.InteropServices;
    using System.Threading;

    using static System.String;

    /// <summary>
    /// Implements logger which logs content into set of files.
    /// </summary>
    [ComVisible(false)]
    public sealed class FileLogger : ILogger, IDisposable {
        /// <summary>
        /// Target log path.
        /// </summary>
        private readonly string _logPath;

        /// <summary>
        /// When <see cref="_lastAutodelete"/> differs from current <see cref="DateTime.Today"/> old log files are deleted
        /// in <see cref="FileLogger.LogDataInternal"/> method.
        /// </summary>
        private DateTime _lastAutodelete;

        /// <summary>
        /// Days to retain.
        /// </summary>
        private int _retentionDays;

        /// <summary>
        /// Synchronization object.
        /// </summary>
        private IReaderWriterLock SyncObject = new MonitorReaderWriterLock();

        /// <summary>
        /// Log file name prefix and postfix.
        /// </summary>
        private string _filePrefix = string.Empty, _filePostfix = "log";

        /// <summary>
        /// MinValue never equals today, so the first write always opens the day's file.
        /// </summary>
        private DateTime _currentFileDate = DateTime.MinValue;
        private FileStream _fileStream;
        private string _preparedLogPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileLogger" /> class.
        /// </summary>
        /// <param name="logPath">Path to store list</param>
        /// <param name="filePrefix">The file prefix.</param>
        /// <param name="retentionDays">Days to retain.</param>
        public FileLogger(string logPath, string filePrefix, int retentionDays)
            : this(logPath, filePrefix, "log", retentionDays) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileLogger" /> class.
        /// </summary>
        /// <param name="logPath">Path to store logs into.</param>
        /// <param name="filePrefix">File prefix to use.</param>
        /// <param name="filePostfix">File postfix to use (without leadind dot).</param>
        /// <param name="retentionDays">Days to retain.</param>
        public FileLogger(string logPath, string filePrefix, string filePostfix, int retentionDays) {
            this._logPath = logPath;

            // Trailing backslashes are stripped and one is added, so both "C:\\logs" and
            // "C:\\logs\\\\" become "C:\\logs\\". A null logPath throws here.
            while (this._logPath.EndsWith("\\", StringComparison.Ordinal))
                this._logPath = this._logPath.Remove(this._logPath.Length - 1);
            this._logPath += Path.DirectorySeparatorChar;

            // FilePrefix must be set after _logPath is normalized, since its setter builds
            // _preparedLogPath from it.
            this.RetentionDays = retentionDays;
            this.FilePrefix = filePrefix;
            this.FilePostfix = filePostfix;

            this._lastAutodelete = DateTime.MinValue;

            // make sure that the directory exists
            DirectoryHelper.DirectoryEnsureExists(this._logPath);
        }

        #region Properties

        /// <summary>
        /// Sets the file prefix.
        /// </summary>
        /// <value>The file prefix.</value>
        public string FilePrefix {
            set {
                this._filePrefix = value;
                this._preparedLogPath = this._logPath + this._filePrefix;
            }
        }

        /// <summary>
        /// Sets the file postfix.
        /// </summary>
        /// <value>The file postfix.</value>
        public string FilePostfix {
            set {
                this._filePostfix = value;
                // An empty or null postfix throws here, as index 0 is read without a length check.
                if (this._filePostfix[0] != '.') this._filePostfix = "." + this._filePostfix;
            }
        }

        /// <summary>
        /// Sets the retention days.
        /// </summary>
        /// <value>The retention days.</value>
        public int RetentionDays {
            set {
                this._retentionDays = value;
            }
        }
        #endregion Properties

        /// <summary>
        /// Logs data.
        /// </summary>
        /// <param name="data">Data to log.</param>
        /// <param name="offset">Start offset.</param>
        /// <param name="length">Length of data.</param>
        private void LogDataInternal(byte[] data, int offset, int length) {
            // Null data or zero length is dropped before the lock is taken.
            if (data != null && length != 0) {
                try {
                    this.SyncObject.AcquireWriterLock();
                    var today = DateTime.Today;

                    // The file is switched at most once per day: the first write on a new date
                    // closes the old stream and opens the file named for today.
                    if (this._currentFileDate != today) {
                        var logName = this.GetLogFilename();

                        if (this._fileStream != null) {
                            this._fileStream.Flush();
                            this._fileStream.Close();
                            this._fileStream.Dispose();
                            this._fileStream = null;
                        }

                        // Up to three open attempts; an IOException, as from another process
                        // holding the file, waits 500 to 999 ms before retrying.
                        for (var i = (byte)3; i > 0; i--) {
                            try {
                                this._fileStream = new FileStream(logName, FileMode.Append, FileAccess.Write, FileShare.Read, 1024);
                                break;
                            } catch (IOException) {
                                // Random is seeded from TickCount on each call, so calls in the
                                // same tick wait the same time.
                                System.Threading.Thread.Sleep(new Random(Environment.TickCount).Next(500, 1000));
                            } catch (ThreadAbortException) {
                                // Thread abort, interrupt and state exceptions leave at once; the
                                // finally block still releases the lock.
                                return;
                            } catch (ThreadInterruptedException) {
                                return;
                            } catch (ThreadStateException) {
                                return;
                            } catch (Exception) {
                                // another exception while opening
                            }
                        }

                        // The date is only recorded once a stream opened; if all attempts failed,
                        // the next write tries again.
                        if (this._fileStream != null) {
                            this._currentFileDate = today;
                        }
                    }

                    if (this._fileStream != null) {
                        try {
                            this._fileStream.Write(data, offset, length);
                            // Each entry ends with CR LF; Flush after every entry keeps the file
                            // current if the process ends.
                            this._fileStream.WriteByte(0x0D);
                            this._fileStream.WriteByte(0x0A);
                            this._fileStream.Flush();
                        } catch (IOException) {
                            System.Threading.Thread.Sleep(new Random(Environment.TickCount).Next(500, 1000));
                        } catch (ThreadAbortException) {
                            return;
                        } catch (ThreadInterruptedException) {
                            return;
                        } catch (ThreadStateException) {
                            return;
                        } catch (Exception) {
                            // another exception while writing
                        }
                    }

                    // int.MinValue turns off cleanup. Cleanup runs at most once per day, and the
                    // date is set before trying, so a failed cleanup is not retried that day.
                    if (this._retentionDays != int.MinValue && this._lastAutodelete != today) {
                        this._lastAutodelete = today;

                        // trying to delete logs below minimum date
                        try {
                            if (!IsNullOrEmpty(this._logPath) && DirectoryHelper.DirectoryExists(this._logPath)) {
                                // Example: retentionDays 7 on the 20th deletes files last written
                                // before midnight of the 13th. Zero deletes anything before today,
                                // including yesterday's file.
                                var deleteUntil = today.AddDays(this._retentionDays * -1);
                                // The pattern matches only files with this logger's prefix and
                                // postfix, so other files in the folder are left alone; today's
                                // open file is newer than the cutoff.
                                foreach (FileInfo file in new DirectoryInfo(this._logPath).GetFiles(this._filePrefix + "*" + this._filePostfix, SearchOption.TopDirectoryOnly)) {
                                    if (file.LastWriteTime < deleteUntil) {
                                        file.Delete();
                                    }
                                }
                            }
                        } catch (Exception) {
                            // unable to delete some files
                        }
                    }
                } finally {
                    // Released in finally so an exception anywhere above cannot leave the lock
                    // held.
                    this.SyncObject.ReleaseWriterLock();
                }
            }
        }

        /// <summary>
        /// Logs the line to the current default log file
        /// <para>Filename format is: yyyyMMdd.log</para>
        /// </summary>
        /// <param name="line">The line.</param>
        public void LogData(string line) {
            // Null and empty lines are skipped; the line is stored as UTF-8 bytes.
            if (!IsNullOrEmpty(line)) { // do not log empty lines
                var data = Encoding.UTF8.GetBytes(line);
                this.LogDataInternal(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Generates filename of log file which is to be used for saving current day's log entries.
        /// </summary>
        /// <returns>Log's filename.</returns>
        private string GetLogFilename() => this._preparedLogPath + DateTime.Today.ToString("yyyyMMdd") + this._filePostfix;

        #region IDisposable Members

        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing) {
            // Managed objects are touched only from Dispose; the finalizer skips the stream, as it
            // may already be finalized.
            if (disposing && this._fileStream != null) {
                this._fileStream.Flush();
                this._fileStream.Close();
                this._fileStream.Dispose();
                this._fileStream = null;
                // Resetting the date makes any later write open the file again rather than write
                // to a null stream.
                this._currentFileDate = DateTime.MinValue;
            }

            // This block also runs from the finalizer, disposing the lock object there as well.
            if (this.SyncObject != null) {
                this.SyncObject.Dispose();
                this.SyncObject = null;
            }
        }

        ~FileLogger() {
            this.Dispose(false);
        }

        #endregion IDisposable Members
    }
}
