/*
 * Describes a trigger event tied to a named variable. Two instances match when their names are
 * equal ignoring case under the invariant culture. GetHashCode uses a case-insensitive hash of the
 * name, so names that differ only by case hash alike.
 */
using System;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
    public class VariableTriggerEvent : TriggerEvent
    {
        private string _variableName;
        public VariableTriggerEvent()
        {
        }

        public virtual string VariableName
        {
            get { return _variableName; }
            set { this.ProcessChange(ref _variableName, value, "Variable name"); }
        }

        public override int GetHashCode()
        {
            return HashHelper.GetFuzzyCaseInsensitiveHashCode(VariableName);
        }

        public override string ToString()
        {
            return "Variable";
        }

        public override bool Equals(object obj)
        {
            if(ReferenceEquals(this, obj))
                return true;

            // The comparison ignores case under the invariant culture, so "Score" and "SCORE" are
            // equal.
            return obj is VariableTriggerEvent other && ZalvaTro.Base.Text.StringsMatch(VariableName, other.VariableName, StringComparison.InvariantCultureIgnoreCase);
        }

        public override void Assign(object source)
        {
            if(!ReferenceEquals(this, source))
            {
                base.Assign(source);

                // Copies only the variable name after the base assignment.
                VariableName = ((VariableTriggerEvent)source).VariableName;
            }
        }
    }
}
