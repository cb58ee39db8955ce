/*
 * Starts an Action on a thread-pool thread without waiting. The completion callback ends the call
 * and discards any exception the action threw, so callers never see a failure.
 */
using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Reflection
{
    [ComVisible(false)]
    public static class AsynchroniousInvoke
    {
        public static void FireAndForget(Action del)
        {
            del.BeginInvoke(EndInvoke, del);
        }

        private static void EndInvoke(IAsyncResult ar)
        {
            Action action = ar.AsyncState as Action;
            try
            {
                action.EndInvoke(ar);
            }
            catch (Exception)
            {
            }
        }
    }
}
