using System;
using System.Windows;
using ZalvaTro.Contracts.Gestures;

// ReSharper disable once CheckNamespace
namespace ZalvaTro.PlayerViewWpf.Gestures
{
    /// <summary>
    /// WPF class providing base functionality for all input processors.
    /// </summary>
    internal abstract class BaseInputProvider : IInputProvider
    {
        #region Properties
        /// <summary>
        /// The element is the input target passed in at construction; the constructor rejects null.
        /// </summary>
        protected readonly UIElement _element; 
        #endregion

        #region Constructor
        /// <summary>
        /// Constructs an instance using the specified values.
        /// </summary>
        /// <param name="element">The element containing the processor.</param>
        /// <exception cref="System.ArgumentNullException">
        /// The 'element' parameter is null (Nothing in Visual Basic).
        /// </exception>
        public BaseInputProvider(UIElement element)
        {
            if (element == null) throw new ArgumentNullException("element");

            _element = element;
        }
        #endregion

        #region Events
        /// <summary>
        /// Occurs when input processing is cancelled.
        /// </summary>
        public event EventHandler InputCancel;
        /// <summary>
        /// Called to raise the InputCancel event.
        /// </summary>
        /// <param name="e">EventArgs</param>
        protected virtual void OnInputCancel(EventArgs e)
        {
            InputCancel?.Invoke(this, e);
        }

        /// <summary>
        /// Occurs when input processing completes.
        /// </summary>
        public event EventHandler<InputCompleteEventArgs> InputComplete;
        /// <summary>
        /// Called to raise the InputComplete event.
        /// </summary>
        /// <param name="e">InputCompleteEventArgs</param>
        protected virtual void OnInputComplete(InputCompleteEventArgs e)
        {
            InputComplete?.Invoke(this, e);
        }

        /// <summary>
        /// Occurs when input as been dragged on the user interface.
        /// </summary>
        public event EventHandler<InputDragEventArgs> InputDrag;
        /// <summary>
        ///  Called to raise the InputDrag event.
        /// </summary>
        /// <param name="e">InputDragEventArgs</param>
        protected virtual void OnInputDrag(InputDragEventArgs e)
        {
            InputDrag?.Invoke(this, e);
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// True if disposed; else false.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Releases this instance.
        /// </summary>
        public void Dispose()
        {
            // Finalization is suppressed because the explicit dispose already ran.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases this instance.
        /// </summary>
        ~BaseInputProvider()
        {
            // The finalizer passes false, so overrides must not touch managed objects on that
            // path.
            Dispose(false);
        }

        /// <summary>
        /// True of invoked by Dispose, false if invoked by the finalized (well, the runtime).
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls do nothing; subclasses should release their own resources and then call
            // this base method.
            if (IsDisposed) return;
            IsDisposed = true;
        }
        #endregion
    }
}
