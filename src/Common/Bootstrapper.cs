/*
 * Collects IBootstrapper instances and runs them on Dispose rather than when they are added.
 * Dispose calls RunBootstrapper on each in the order added, then clears and drops the list, so a
 * second Dispose runs nothing.
 */
using System.Collections.Generic;

namespace PellaLor.Common
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class Bootstrapper : System.IDisposable
    {
        private List<IBootstrapper> _bootstrapperList = new List<IBootstrapper>();

        public void AddBoostrapper(IBootstrapper bootstrapper)
        {
            _bootstrapperList.Add(bootstrapper);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (_bootstrapperList != null)
            {
                foreach (IBootstrapper bootstrapper in _bootstrapperList)
                {
                    bootstrapper.RunBootstrapper();
                }

                // From here on the list is null, so AddBoostrapper called after Dispose throws
                // NullReferenceException.
                _bootstrapperList.Clear();
                _bootstrapperList = null;
            }
        }

        #endregion
    }
}
