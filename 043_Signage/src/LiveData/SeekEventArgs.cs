using System;
using System.Collections.Generic;

namespace Signage.LiveData
{
    /// <summary>
    /// Opaque class that holds the data for the seek event
    /// </summary>
    public class SeekEventArgs : EventArgs
    {
        public readonly SeekOperation Operation;

        // These should be initialized in SeekOperation.FieldNameValue.
        private Dictionary<string, string> _fieldNameValuePairs = new Dictionary<string, string>();

        public SeekEventArgs(SeekOperation operation)
        {
            Operation = operation;
        }

        /// <summary>
        /// Gets or sets a value to indicate that the seek can wrap. That is, a publish point cycle
        /// action to seek-next when on the last page should wrap to first page. Also, a PerformSeek
        /// may wrap if possible.
        /// </summary>
        /// <value><c>true</c> if this instance can wrap; otherwise, <c>false</c>.</value>
        public bool CanWrap { get; set; }

        /// <summary>
        /// The cancel flag. Set to true in the delegate to cancel the current seek operation.
        /// </summary>
        public bool WantStop { get; set; }

        public int PageNumber { get; set; }

        public IDictionary<string, string> FieldNameValuePairs { get { return _fieldNameValuePairs; } }

        /// <summary>
        /// Replaces, not merges: the existing pairs are always cleared, and null leaves the set
        /// empty.
        /// </summary>
        public void SetFieldNameAndValues(IDictionary<string, string> fieldNameValuePairs)
        {
            _fieldNameValuePairs.Clear();
            if (fieldNameValuePairs != null)
            {
                foreach (var pair in fieldNameValuePairs)
                {
                    _fieldNameValuePairs[pair.Key] = pair.Value;
                }
            }
        }
    }
}
