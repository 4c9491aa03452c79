/*
 * Immutable event data for a variable assignment, recording whether a value existed before and
 * after the assignment and what each value was.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZalvaTro.Download.Context
{
    /// <summary>
    /// Event args for the PlaylistContext.VariableSet event.
    /// </summary>
    public class VariableSetEventArgs
    {
        private readonly string _name;
        private readonly bool _wasOldValueSet;
        private readonly string _oldValue;
        private readonly string _newValue;
        private readonly bool _isNewValueSet;

        public string Name => _name;

        public bool WasOldValueSet => _wasOldValueSet;

        public string OldValue => _oldValue;

        public string NewValue => _newValue;

        public bool IsNewValueSet => _isNewValueSet;

        public VariableSetEventArgs(string name, bool wasOldValueSet, string oldValue, bool isNewValueSet,
            string newValue)
        {
            _name = name;
            _wasOldValueSet = wasOldValueSet;
            // A value whose flag is false is stored as null, so OldValue and NewValue never hold
            // data that was marked unset.
            _oldValue = wasOldValueSet ? oldValue : null;
            _isNewValueSet = isNewValueSet;
            _newValue = isNewValueSet ? newValue : null;
        }

        public bool IsName(string name)
        {
            return string.Equals(Name, name, System.StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Going from unset to set counts as a change, set to unset counts as a change, and unset
        /// to unset does not. Two set values are compared ordinally and case-sensitively, so "On"
        /// to "on" is a change even though IsName ignores case.
        /// </summary>
        public bool DidValueChange
        {
            get
            {
                if (!WasOldValueSet) return IsNewValueSet;

                if (!IsNewValueSet) return WasOldValueSet;

                return !string.Equals(OldValue, NewValue);
            }
        }
    }
}
