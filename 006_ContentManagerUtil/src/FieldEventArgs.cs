using System;
using System.Diagnostics.CodeAnalysis;

namespace ContentManager.Util
{
    /// <summary>
    /// A strongly-typed EventArgs implementation.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class FieldEventArgs<T> : EventArgs
    {
        /// <summary>
        /// They Value held by this instance.
        /// </summary>
        [AllowNull]
        public T Value;

        /// <summary>
        /// Constructor that sets Value to its default value.
        /// </summary>
        public FieldEventArgs()
        { }

        /// <summary>
        /// Constructor that sets Value to its corresponding parameter value.
        /// </summary>
        /// <param name="value"></param>
        public FieldEventArgs([AllowNull] T value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// A convenience class that makes instantiating FieldEventArgs&lt;T&gt; types less verbose.
    /// </summary>
    public static class FieldEventArgs
    {
        /// <summary>
        /// T is inferred from the argument. A bare null literal therefore needs an explicit type
        /// argument, as in Create&lt;string&gt;(null).
        /// </summary>
        public static FieldEventArgs<T> Create<T>([AllowNull] T value)
        {
            return new FieldEventArgs<T>(value);
        }
    }
}
