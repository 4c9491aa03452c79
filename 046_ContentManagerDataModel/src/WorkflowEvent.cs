/*
 * One entry in a workflow's action log: who acted, when in UTC, with what comment and what kind of
 * action. Equals and GetHashCode use all six of these fields, and Assign copies them after the
 * base class's own fields.
 */
using System;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
    public class WorkflowEvent
		: BaseLevel
    {
        public virtual Guid UserId { get; set; }

        public virtual string UserName { get; set; }

        public virtual string UserDescription { get; set; }

        public virtual DateTime WhenUtc { get; set; }

        public virtual string Comments { get; set; }

        public virtual WorkflowEventType EventCode { get; set; }

        public override bool NameSpecified
        {
            // Under the XmlSerializer "…Specified" convention, returning false tells the
            // serializer to leave out the inherited Name member when it writes an event.
            get { return false; }
        }

        public override bool Equals(object obj)
        {
            var workflowEvent = obj as WorkflowEvent;
            if (workflowEvent == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // WhenUtc is compared exactly, so two events logged by the same user with the same
            // text are still different unless their timestamps match to the tick.
            return UserId == workflowEvent.UserId &&
                UserName == workflowEvent.UserName &&
                UserDescription == workflowEvent.UserDescription &&
                WhenUtc == workflowEvent.WhenUtc &&
                Comments == workflowEvent.Comments &&
                EventCode == workflowEvent.EventCode;
        }

        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(UserId, UserName, UserDescription, WhenUtc, Comments, EventCode);
        }

        public override void Assign(object source)
        {
            if (this == source)
                return;
            // The base fields are copied first; the cast then requires the source to be a
            // WorkflowEvent, or it throws InvalidCastException.
            base.Assign(source);

            var sourceEvent = (WorkflowEvent)source;
            UserId = sourceEvent.UserId;
            UserName = sourceEvent.UserName;
            UserDescription = sourceEvent.UserDescription;
            WhenUtc = sourceEvent.WhenUtc;
            Comments = sourceEvent.Comments;
            EventCode = sourceEvent.EventCode;
        }
    }
}
