using System;
using System.Threading;
using static Logging;

namespace ContentManager.Util
{
    /// <summary>
    ///     A helper to manage posting actions to the given
    ///     <see cref="SynchronizationContext"/>. If the post must
    ///     be performed, it will use the context's current
    ///     <see cref="SynchronizationContext.Post(SendOrPostCallback,object)"/>.
    ///     However, if <see cref="CallDirectlyIfPossible"/> is <c>true</c>
    ///     and the current context matches that given in the constructor,
    ///     the action will be called directly.
    /// </summary>
    /// <remarks>
    ///     This is helpful in situations where asynchronous code may be called
    ///     from a worker thread and jump back up to the client thread before returning for
    ///     things like e.g. event handlers that must be posted.
    /// </remarks>
    public class SynchronizationHelper
    {
        readonly SynchronizationContext _context;

        /// <summary>
        /// Captures the context current on the constructing thread, so construct this on the thread
        /// that later posts must return to.
        /// </summary>
        public SynchronizationHelper()
        {
            _context = SynchronizationContext.Current;
            // A null context is only logged; a later post that is not called directly would then
            // fail on the null field.
            if (_context == null)
                Logger.Error(nameof(SynchronizationHelper) + ": SynchronizationContext.Current is null.");
            // Defaults to calling directly when already on the captured context, so a post made
            // there runs synchronously before Post returns.
            CallDirectlyIfPossible = true;
        }

        public bool CallDirectlyIfPossible { get; set; }

        /// <summary>
        ///     Returns true if <see cref="Post(System.Action)"/>
        ///     must be called when trying to invoke a method without
        ///     the risk of an <c>InvalidOperationException</c> occurring.
        ///     Note that this implementation uses a simple
        ///     reference equality comparison of the given context and
        ///     the context at the time of the call, so the return value
        ///     could change.
        /// </summary>
        public bool MustPost => _context != SynchronizationContext.Current;

        /// <summary>
        /// Posting is forced when direct calls are disabled; otherwise it happens only when the
        /// current context is not the captured one by reference.
        /// </summary>
        bool ShouldPost => !CallDirectlyIfPossible || MustPost;

        /// <summary>
        ///     Post the action to the context, or just call it directly if
        ///     <see cref="CallDirectlyIfPossible"/> is <c>true</c>
        ///     and we're currently in that context already.
        /// </summary>
        public void Post(Action d)
        {
            // When posted, the action runs later on the context, so exceptions surface there and
            // not to this caller.
            if (ShouldPost)
                _context.Post(_ => d(), null);
            else
                d();
        }

        /// <summary>
        /// The argument is captured by the closure at call time, so later changes to a reference
        /// type's contents are still seen when the post runs.
        /// </summary>
        public void Post<T>(Action<T> d, T arg)
        {
            if (ShouldPost)
                _context.Post(_ => d(arg), null);
            else
                d(arg);
        }

        public void Post<T1, T2>(Action<T1, T2> d, T1 arg1, T2 arg2)
        {
            if (ShouldPost)
                _context.Post(_ => d(arg1, arg2), null);
            else
                d(arg1, arg2);
        }
    }
}
