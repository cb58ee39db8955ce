using System.Runtime.InteropServices;

namespace PellaLor.Common.Datatypes
{
    /// <summary>
    /// Defines the singleton object's dispose strategies.
    /// </summary>
    [ComVisible(false)]
    public enum SingletonDisposeStrategyEnum
    {
        /// <summary>
        /// Normal dispose; singleton object can be reinitialized after disposed.
        /// </summary>
        Normal = 1,

        /// <summary>
        /// Dispose the singleton object after all other <see cref="DisposeAsLast"/> singleton objects have been disposed.
        /// </summary>
        DisposeAsLast = 2,

        /// <summary>
        /// Singleton object won't be disposed; 
        /// singleton object owner must take care of disposing the singleton object.
        /// </summary>
        SelfMaintained = 3
    }
}
