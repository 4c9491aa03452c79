// Stand-in for CefSharp's Cef class (not served by any registry): initializes and shuts down the (absent) engine
// once per process, as the real one allows.
using System;

namespace CefSharp
{
    public static class Cef
    {
        private static readonly object Lock = new object();

        /// <summary>Null until <see cref="Initialize"/> is called, true after, false once shut down.</summary>
        public static bool? IsInitialized { get; private set; }

        /// <summary>Starts the engine. It can be started once per process only.</summary>
        public static bool Initialize(CefSettingsBase settings)
        {
            if (settings is null) throw new ArgumentNullException(nameof(settings));
            lock (Lock)
            {
                if (IsInitialized.HasValue)
                {
                    throw new InvalidOperationException("Cef can only be initialized once per process.");
                }
                IsInitialized = true;
                return true;
            }
        }

        /// <summary>Stops the engine; nothing happens if it was not started.</summary>
        public static void Shutdown()
        {
            lock (Lock)
            {
                if (IsInitialized == true)
                {
                    IsInitialized = false;
                }
            }
        }
    }
}
