using System.Threading;

namespace ZalvaTro.MonitorControl
{
    /// <summary>
    /// Wakes a worker that waits on a semaphore.
    /// </summary>
    internal static class SemaphoreExtensions
    {
        /// <summary>
        /// A release past the semaphore's maximum is skipped, since the worker is already due to
        /// wake and drains everything queued on its next pass.
        /// </summary>
        public static void ReleaseIfNotFull(this Semaphore semaphore)
        {
            try
            {
                semaphore.Release();
            }
            catch (SemaphoreFullException)
            {
            }
        }
    }
}
