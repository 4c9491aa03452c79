/*
 * Gives each thread its own Random, created lazily on that thread's first call and seeded from one
 * shared generator. The static Next, NextBytes and NextDouble methods all forward to the calling
 * thread's instance, so only the first call on each thread takes a lock.
 */
using System;

namespace ContentManager.Util
{
    /// <summary>
    ///     Slightly tweaked from:
    ///     https://stackoverflow.com/questions/19270507/correct-way-to-use-random-in-multithread-application
    ///     to give a static interface.
    /// </summary>
    public static class ThreadSafeRandom
    {
        static readonly Random _global = new();

        /// <summary>
        /// ThreadStatic gives every thread a separate slot that starts out null, so one generator
        /// is never shared between threads.
        /// </summary>
        [ThreadStatic]
        static Random? _local;

        public static Random ThisThreadsRandom
        {
            get
            {
                if (_local == null)
                {
                    int seed;
                    // The lock is needed because every thread's first call draws its seed from
                    // this one shared Random.
                    lock (_global)
                    {
                        seed = _global.Next();
                    }
                    _local = new Random(seed);
                }
                return _local;
            }
        }

        public static int Next()
        {
            return ThisThreadsRandom.Next();
        }

        public static int Next(int maxValue)
        {
            return ThisThreadsRandom.Next(maxValue);
        }

        public static int Next(int minValue, int maxValue)
        {
            return ThisThreadsRandom.Next(minValue, maxValue);
        }

        public static void NextBytes(byte[] buffer)
        {
            ThisThreadsRandom.NextBytes(buffer);
        }

        public static double NextDouble()
        {
            return ThisThreadsRandom.NextDouble();
        }
    }
}
