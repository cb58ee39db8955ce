using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common
{
    /// <summary>
    ///     Static class containing random number generator.
    /// </summary>
    [ComVisible(false)]
    public static class GlobalRandomNumber
    {
#pragma warning disable 165
        /// <summary>
        /// ThreadStatic fields start null on every thread, so each thread builds its own Random on
        /// first use.
        /// </summary>
        [ThreadStatic] private static Random _local;
#pragma warning restore 165

        private static readonly Random _global = new Random();

        /// <summary>
        ///     Ensures that each thread has its own local random number generator instance.
        /// </summary>
        private static void EnsureLocalRandomGeneratorPerThread()
        {
#pragma warning disable 420
            if (_local == null)
            {
                int seed;
                // Random is not thread-safe, so the shared seed generator is locked. Seeding from
                // it stops threads created in the same tick from getting identical sequences.
                lock (_global)
                {
                    seed = _global.Next();
                }
                _local = new Random(seed);
            }
#pragma warning restore 420
        }

        /// <summary>
        ///     Gets a random number.
        /// </summary>
        /// <param name="minValue">Lowest value possible to get.</param>
        /// <param name="maxValue">Highest value possible to get, NOT inclusive!</param>
        /// <returns>A random number between minimum and maximum value.</returns>
        public static int Next(int minValue, int maxValue)
        {
            EnsureLocalRandomGeneratorPerThread();
            // Throws ArgumentOutOfRangeException when minValue exceeds maxValue; equal bounds
            // return minValue.
            return _local.Next(minValue, maxValue);
        }
    }
}
