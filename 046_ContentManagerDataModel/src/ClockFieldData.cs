/*
 * Free-form data whose builtin is fixed at construction to a DateBuiltin; the overridden setter
 * discards every value assigned later.
 */
using System;

namespace ContentManager.DataModel
{
    [Serializable]
    public class ClockFieldData : FreeFormBuiltinData
    {
        public const String DisplayFieldName = "Date/Time";

        public ClockFieldData() : base()
        {
            // Assigned through base because this class's own setter ignores values.
            base.Builtin = new DateBuiltin();
        }

        public override FieldDataBuiltin Builtin
        {
            get
            {
                return base.Builtin;
            }
            set
            {
                // Can't call base.Builtin here - It breaks the serializer.
            }
        }
    }

}
