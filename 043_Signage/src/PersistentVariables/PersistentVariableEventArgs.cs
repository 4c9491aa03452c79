/*
 * Event data carrying a key string, its value string, and a Guid domain that callers may set.
 */
using System;

namespace Signage.PersistentVariables
{
    public class PersistentVariableEventArgs : EventArgs
    {
        public string Key { get; set; }

        public string Value { get; set; }

        public PersistentVariableEventArgs()
        {
        }

        public Guid Domain { get; set; } = Guid.Empty;
    }
}
