using System;
using System.Threading;

namespace ZalvaTro.MonitorControl
{
    /// <summary>
    /// Holds the mutex for the lifetime of a using block. The constructor waits on it and Dispose
    /// releases it.
    /// </summary>
    public class MutexLock : IDisposable
    {
        /// <summary>
        /// Holds the mutex that we want to synch with
        /// </summary>
        private Mutex c_mutex;

        /// <summary>
        /// Constructors
        /// </summary>
        public MutexLock(Mutex a_mutex)
        {
            // Set the mutex that we wanat to synch to
            c_mutex = a_mutex;

            // Get the mutex
            c_mutex.WaitOne();
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~MutexLock()
        {
            // Runs on the finalizer thread, which does not own the mutex.
            Dispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // The finalizer has nothing left to do after Dispose.
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Private Dispose function
        /// </summary>
        protected void Dispose(bool a_disposing)
        {
            // Release the mutex, only from the owning thread via Dispose
            if (a_disposing)
            {
                c_mutex.ReleaseMutex();

                // Set the reference to null, this does not always happen when 
                // the destructor is called.
                c_mutex = null;
            }
        }
    }
}
