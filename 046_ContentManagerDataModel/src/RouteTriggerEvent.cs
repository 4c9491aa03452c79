/*
 * Describes a trigger event with no data of its own: every RouteTriggerEvent equals every other
 * one. The hash comes from the type name, so all instances share it.
 */
using ContentManager.DataModel.Security;

namespace ContentManager.DataModel
{
    public class RouteTriggerEvent : TriggerEvent
    {
        public RouteTriggerEvent()
        {
        }

        public override bool Equals(object obj)
        {
            if(ReferenceEquals(this, obj))
                return true;

            if(!(obj is RouteTriggerEvent))
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            return nameof(RouteTriggerEvent).GetHashCode();
        }

        public override string ToString()
        {
            return @"Route";
        }
    }
}
