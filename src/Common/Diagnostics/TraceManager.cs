/*
 * Holds the process-wide TraceSource and four optional callbacks for forced event traces.
 * ForceEventTrace chooses one callback by the number of string arguments. Callers install the
 * callbacks with InitializeForceEventTrace first; until then, forced traces do nothing.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using PellaLor.Common.IO;

namespace PellaLor.Common.Diagnostics
{
    /// <summary>
    /// Provide ways to configure tracing.
    /// </summary>
    [ComVisible(false)]
    public static class TraceManager
    {
        /// <summary>
        /// Provides access to the global trace source.
        /// </summary>
        private static TraceSource _ts;

        private static ForceEventTrace0 _forceEventTrace0 = null;
        private static ForceEventTrace1 _forceEventTrace1 = null;
        private static ForceEventTrace2 _forceEventTrace2 = null;
        private static ForceEventTrace3 _forceEventTrace3 = null;

        /// <summary>
        /// Only zero to three arguments are dispatched; for example, four arguments match no case
        /// and nothing is traced. A callback left null is skipped silently.
        /// </summary>
        public static void ForceEventTrace(TraceEventType eventType, int id, string message, params string[] args)
        {
            switch (args.Length)
            {
                case 0:
                    if (_forceEventTrace0 != null)
                    {
                        _forceEventTrace0(eventType, id, message);
                    }

                    break;
                case 1:
                    if (_forceEventTrace1 != null)
                    {
                        _forceEventTrace1(eventType, id, message, args[0]);
                    }
                    break;
                case 2:
                    if (_forceEventTrace2 != null)
                    {
                        _forceEventTrace2(eventType, id, message, args[0], args[1]);
                    }
                    break;
                case 3:
                    if (_forceEventTrace3 != null)
                    {
                        _forceEventTrace3(eventType, id, message, args[0], args[1], args[2]);
                    }
                    break;
            }
        }

        /// <summary>
        /// All four callbacks are replaced together, so passing null for one turns off forced
        /// traces of that argument count.
        /// </summary>
        public static void InitializeForceEventTrace(ForceEventTrace0 del0, ForceEventTrace1 del1, ForceEventTrace2 del2, ForceEventTrace3 del3)
        {
            _forceEventTrace0 = del0;
            _forceEventTrace1 = del1;
            _forceEventTrace2 = del2;
            _forceEventTrace3 = del3;
        }

        /// <summary>
        /// This is a plain unsynchronised get and set; it stays null until some caller assigns it.
        /// </summary>
        public static TraceSource TraceSource
        {
            get
            {
                return _ts;
            }
            set
            {
                _ts = value;
            }
        }
    }
}
