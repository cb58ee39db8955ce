using System.Diagnostics;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Diagnostics
{
    /// <summary>
    /// ForceEventTrace callback with no arguments.
    /// </summary>
    /// <param name="eventType">Event type</param>
    /// <param name="id">ID</param>
    /// <param name="message">Message</param>
    [ComVisible(false)]
    public delegate void ForceEventTrace0(
        TraceEventType eventType, int id, string message);

    /// <summary>
    /// ForceEventTrace callback with one argument.
    /// </summary>
    /// <param name="eventType">Event type</param>
    /// <param name="id">ID</param>
    /// <param name="message">Message</param>
    /// <param name="arg1">Arg</param>
    [ComVisible(false)]
    public delegate void ForceEventTrace1(
        TraceEventType eventType, int id, string message, string arg1);

    /// <summary>
    /// ForceEventTrace callback with two arguments.
    /// </summary>
    /// <param name="eventType">Event type</param>
    /// <param name="id">ID</param>
    /// <param name="message">Message</param>
    /// <param name="arg1">Arg</param>
    /// <param name="arg2">Arg</param>
    [ComVisible(false)]
    public delegate void ForceEventTrace2(
        TraceEventType eventType, int id, string message, string arg1, string arg2);

    /// <summary>
    /// ForceEventTrace callback with three arguments.
    /// </summary>
    /// <param name="eventType">Event type</param>
    /// <param name="id">ID</param>
    /// <param name="message">Message</param>
    /// <param name="arg1">Arg</param>
    /// <param name="arg2">Arg</param>
    /// <param name="arg3">Arg</param>
    [ComVisible(false)]
    public delegate void ForceEventTrace3(
        TraceEventType eventType, int id, string message, string arg1, string arg2, string arg3);
}
