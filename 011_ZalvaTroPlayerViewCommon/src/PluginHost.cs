namespace ZalvaTro.PlayerViewCommon
{
    /// <summary>
    /// Base for plugin hosts. It exposes hooks around the begin and end of initialization for
    /// subclasses to raise.
    /// </summary>
    public abstract class PluginHost : IDisposable
    {        
        /// <summary>
        /// Occurs before end initialization.
        /// </summary>
        public event EventHandler? BeforeEndInit;

        /// <summary>
        /// Raises the BeforeEndInit event.  
        /// </summary>
        protected virtual void OnBeforeEndInit(EventArgs e)
        {
            // Copying the delegate first avoids a race if a handler unsubscribes in between.
            var handler = BeforeEndInit;
            if (handler is not null) handler(this, e);
        }
        
        /// <summary>
        /// Occurs after begin initialization.
        /// </summary>
        public event EventHandler? AfterBeginInit;

        /// <summary>
        /// Raises the AfterBeginInit event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected virtual void OnAfterBeginInit(EventArgs e)
        {
            var handler = AfterBeginInit;
            if (handler is not null) handler(this, e);
        }

        /// <summary>Releases unmanaged resources.</summary>
        ~PluginHost() => Dispose(disposing: false);

        /// <summary>Releases all resources used.</summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Releases the managed and unmanaged resources used.</summary>
        /// <param name="disposing">
        /// True when releasing the managed and unmanaged resources used;
        /// otherwise, false when releasing only the unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
