/*
 * Describes a trigger event that fires on stop and is qualified by an invoke condition. The
 * condition is stored as an enum but written to XML as its name. When XML is read, the name is
 * converted through EnumUtils with DurationComplete as the fallback.
 */
using ZalvaTro.Base;
using System;
using System.Text;
using ContentManager.Util;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    public class StopTriggerEvent : TriggerEvent
    {
        private StopTriggerInvokeCondition _invokeCondition;

        [XmlIgnore]
        public virtual StopTriggerInvokeCondition InvokeCondition
        {
            get { return _invokeCondition; }
            set { this.ProcessChange(ref _invokeCondition, value, "Invoke condition"); }
        }

        [XmlElement(nameof(InvokeCondition))]
        public virtual string SerializableInvokeCondition
        {
            get { return InvokeCondition.ToString(); }
            // Writes the field directly instead of using the property, so loading from XML skips
            // ProcessChange.
            set { _invokeCondition = EnumUtils.Convert(this, value, StopTriggerInvokeCondition.DurationComplete); }
        }

        public override int GetHashCode()
        {
            // The hash uses the condition, the only field Equals compares, so instances that are
            // equal hash alike.
            return InvokeCondition.GetHashCode();
        }

        public override string ToString()
        {
            return "Stop";
        }

        public override bool Equals(object obj)
        {
            if(ReferenceEquals(this, obj))
                return true;

            // Any other StopTriggerEvent with the same condition is equal, regardless of base
            // fields.
            return obj is StopTriggerEvent other && InvokeCondition == other.InvokeCondition;
        }

        public override void Assign(object source)
        {
            if(!ReferenceEquals(this, source))
            {
                base.Assign(source);

                InvokeCondition = ((StopTriggerEvent)source).InvokeCondition;
            }
        }
    }
}
