/*
 * Links one WorkflowEvent to the id of the item it concerns. Id is left out of the XML and is not
 * used by Equals or GetHashCode, so equality depends only on ItemId and the event.
 */
using System;
using System.Xml.Serialization;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
    public class WorkflowAuditEvent
    {
        public WorkflowAuditEvent()
        {
        }
        
        public WorkflowAuditEvent(WorkflowEvent workflowEvent, Guid itemId)
        {
            Event = workflowEvent;
            ItemId = itemId;
        }

        [XmlIgnore]
        public virtual long Id { get; set; }

        public virtual WorkflowEvent Event { get; set; }

        public virtual Guid ItemId { get; set; }

        public override bool Equals(object obj)
        {
            var workflow = obj as WorkflowAuditEvent;
            if (workflow == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            return ItemId == workflow.ItemId &&
                EqualsHelpers.ObjectEquals(Event, workflow.Event);
        }

        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(ItemId, Event);
        }
    }
}
