/*
 * Tracks one approval request for an item: who asked for it, which approvers are listed, which of
 * them have approved so far, and a log of WorkflowEvent records. RequestApproval opens a request
 * and clears earlier approvals. Approve takes a single-approval path for the Any type and an
 * ordered path for every other type; in the ordered path, NextApprovers picks the approver whose
 * position equals the number of approvals already recorded. Reject and AutoApprove close the
 * request, and each action appends an event through AddWorkflowEvent. The history text, the last
 * comment and the last approver name are all read back from that event log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
	public class Workflow
		: BaseLevel
    {
        /// <summary>
        /// Events kept in the order the actions happened; LastComment and
        /// LastApprovedOrRejectedEvent rely on this order.
        /// </summary>
        private readonly List<WorkflowEvent> _workflowEvents = new List<WorkflowEvent>();
        /// <summary>
        /// Ordered approver list; for serial approval its order is the order in which approvers are
        /// asked.
        /// </summary>
        private readonly List<Guid> _approverIds = new List<Guid>();
        /// <summary>
        /// One id per approval since the last request. Its Count is the index of the next serial
        /// approver, so RequestApproval and Reject clear it. It is not readonly because Assign and
        /// the XML setter replace the list instance.
        /// </summary>
        private List<Guid> _approvedByIds = new List<Guid>();

        private Guid _requestorId = Guid.Empty;
        private WorkflowApprovalType _approvalType;
        private string _requestorName;
        private string _requestorEmail;
        private string _configurationName;
        private bool _isApprovalRequested;

        public Workflow()
        {
        }

        /// <summary>
        /// Copies the configuration's approver ids into this workflow's own list when it is
        /// constructed, so later edits to the configuration's approvers are not seen here.
        /// </summary>
        public Workflow(WorkflowConfiguration workflowConfiguration)
        {
            if (workflowConfiguration == null)
                throw new ArgumentNullException(nameof(workflowConfiguration));

            if (workflowConfiguration.WorkflowApproverIds != null)
                _approverIds.AddRange(workflowConfiguration.WorkflowApproverIds);

            _approvalType = workflowConfiguration.ApprovalType;
            _configurationName = workflowConfiguration.Name;
        }

        /// <summary>
        /// Not written to XML directly; SerializableApprovers carries the same ids as an array.
        /// </summary>
        [XmlIgnore]
        public virtual IEnumerable<Guid> ApproverIds
        {
            get
            {
                return _approverIds;
            }
            protected internal set
            {
                this.ReplaceItems(_approverIds, value, nameof(ApproverIds));
            }
        }

        [XmlArray("ApproverIds")]
        public virtual Guid[] SerializableApprovers
        {
            get
            {
                // The getter returns a new array each time, so changing that array does not change
                // _approvedIds.
                return ApproverIds == null ? new Guid[0] : ApproverIds.ToArray();
            }
            set
            {
                ApproverIds = value != null ? new List<Guid>(value) : null;
            }
        }


        [XmlArray("ApprovedByIds")]
        public virtual Guid[] SerializableApprovedByIds
        {
            get
            {
                return _approvedByIds == null ? new Guid[0] : _approvedByIds.ToArray();
            }
            set
            {
                // Replaces the list without going through ProcessChange, and a null array sets the
                // field to null.
                _approvedByIds = value != null ? new List<Guid>(value) : null;
            }
        }

        public virtual bool IsApprovalRequested
        {
            get { return _isApprovalRequested; }
            set
            {
                this.ProcessChange(ref _isApprovalRequested, value, "Is approval requested");
            }
        }


        public virtual WorkflowApprovalType ApprovalType
        {
            get { return _approvalType; }
            set
            {
                this.ProcessChange(ref _approvalType, value, "Approval type");
            }
        }

        public virtual string ConfigurationName
        {
            get { return _configurationName; }
            set
            {
                this.ProcessChange(ref _configurationName, value, "Workflow configuration name");
            }
        }

        [XmlIgnore]
        public virtual IEnumerable<WorkflowEvent> WorkflowEvents
        {
            get
            {
                return _workflowEvents;
            }
            set
            {
                this.ProcessListChange(_workflowEvents, value, "Workflow events");
            }
        }

        [XmlElement("WorkflowEvents")]
        public virtual WorkflowEvent[] SerializableWorkflowEvents
        {
            get
            {
                return WorkflowEvents == null ? new WorkflowEvent[0] : WorkflowEvents.ToArray();
            }
            set
            {
                WorkflowEvents = value != null ? new List<WorkflowEvent>(value) : null;
            }
        }

        /// <summary>
        /// Return a string containing a history of all approval request activity, conveniently
        /// formatted to include in a notification message.
        /// </summary>
        public string GetHistoryListForMessageBody()
        {
            StringBuilder message = new StringBuilder();
            bool isFirst = false;
            // isFirst is false only before the first event, so the blank line goes between event
            // blocks and not before the first one. With two events the result is block one, a
            // blank line, then block two.
            foreach (var wfEvent in WorkflowEvents)
            {
                if (isFirst)
                    message.AppendLine();

                message.AppendLine(wfEvent.EventCode.ToString());

                message.AppendLine(wfEvent.UserName);

                // Converts the stored UTC time to local time and formats it with the current
                // culture's general date/time pattern.
                message.AppendLine(wfEvent.WhenUtc.ToLocalTime().ToString("G"));

                message.AppendLine(wfEvent.Comments);
                isFirst = true;
            }

            return message.ToString();
        }

        public virtual Guid RequestorId
        {
            get
            {
                return _requestorId;
            }
            set
            {
                this.ProcessChange(ref _requestorId, value, nameof(RequestorId));
            }
        }

        public virtual string RequestorName
        {
            get
            {
                return _requestorName;
            }
            set
            {
                this.ProcessChange(ref _requestorName, value, nameof(RequestorName));
            }
        }

        public virtual string RequestorEmail
        {
            get
            {
                return _requestorEmail;
            }
            set
            {
                this.ProcessChange(ref _requestorEmail, value, nameof(RequestorEmail));
            }
        }

        /// <summary>
        /// True only when the user's id is in NextApprovers. A null user, or a workflow with no
        /// open request, gives false.
        /// </summary>
        public virtual bool IsCurrentApprover(User user)
        {
            bool isApprover = false;
            if (user != null)
            {
                isApprover = NextApprovers().Contains(user.UniqueId);
            }

            return isApprover;
        }

        /// <summary>
        /// Checks the full approver list whatever the request state or approval progress.
        /// </summary>
        public virtual bool IsAnyApprover(User user)
        {
            bool isApprover = false;
            if (user != null)
            {
                isApprover = _approverIds.Contains(user.UniqueId);
            }

            return isApprover;
        }

        /// <summary>
        /// Returns the next approvers.  In AnyApprover scenario
        /// this list will contain all users in the approver list.
        /// </summary>
        public virtual IEnumerable<Guid> NextApprovers()
        {
            // Returns an empty list when no request is open. Serial example: approvers [A, B, C]
            // with one approval recorded gives [B]; with three approvals it gives an empty list.
            List<Guid> nextApprovers = new List<Guid>();

            if (IsApprovalRequested)
            {
                if (ApprovalType == WorkflowApprovalType.Any)
                {
                    // For the Any type, every listed approver is eligible until the first approval
                    // is recorded, and after that nobody is.
                    if (_approvedByIds.Count == 0)
                    {
                        // for any approval use cases the workflow is finished after a single approval
                        nextApprovers.AddRange(_approverIds);
                    }
                }
                else
                {
                    // This branch handles every type except Any. The Count check keeps the index
                    // inside the list after the last approver has approved.
                    if (_approvedByIds.Count < _approverIds.Count)
                    {
                        var nextApprover = _approverIds[_approvedByIds.Count];
                        nextApprovers.Add(nextApprover);
                    }
                }
            }

            return nextApprovers;
        }

        public virtual int ApproverCount
        {
            get
            {
                // Only AllSerial needs one approval per listed approver; every other type needs
                // one approval.
                int count = 1;
                if (_approvalType == WorkflowApprovalType.AllSerial)
                {
                    count = _approverIds.Count;
                }
                return count;
            }
        }

        public virtual int ApprovedByCount
        {
            get { return _approvedByIds.Count; }
        }

        /// <summary>
        /// Formatted application friendly approver name fetched from the last approved or rejected event in the chain.
        /// </summary>
        public virtual string LastApproverName
        {
            get
            {
                var approverName = string.Empty;
                var lastApprovalEvent = LastApprovedOrRejectedEvent;

                if (lastApprovalEvent != null)
                {
                    // Produces "Description (Name)" when the event has a description, otherwise
                    // just the name. When no approve or reject event exists, the result is an
                    // empty string.
                    approverName = !string.IsNullOrEmpty(lastApprovalEvent.UserDescription) ? lastApprovalEvent.UserDescription + " (" + lastApprovalEvent.UserName + ")" : lastApprovalEvent.UserName;
                }
                return approverName;
            }
        }

        /// <summary>
        /// Id of the next approver in a serial workflow, or Guid.Empty when there is none.
        /// </summary>
        public virtual Guid NextSerialApproverId
        {
            get
            {
                var id = Guid.Empty;

                // Guid.Empty is returned for any type other than AllSerial, and also when no
                // approval is pending.
                if (ApprovalType == WorkflowApprovalType.AllSerial && NextApprovers().Any())
                {
                    id = NextApprovers().First();
                }

                return id;
            }
        }

        public virtual string LastComment
        {
            get
            {
                var comment = string.Empty;
                // Takes the comment of the latest event of any type, including request and cancel
                // events, so the result can be null when that event had no comment.
                if (WorkflowEvents.Any())
                {
                    comment = WorkflowEvents.Last().Comments;
                }

                return comment;
            }
        }

        /// <summary>
        /// The requestor must be non-null because its members are read directly. Clearing the
        /// approvals restarts a serial workflow at its first approver. The event log is kept.
        /// </summary>
        public virtual void RequestApproval(User requestor, string comments)
        {
            RequestorId = requestor.UniqueId;
            RequestorName = requestor.ToString();
            RequestorEmail = requestor.EmailAddress;
            IsApprovalRequested = true;
            _approvedByIds?.Clear();

            AddWorkflowEvent(WorkflowEventType.ApprovalRequested, requestor, comments);
        }

        /// <summary>
        /// Supports the ability for any approver to reject an approval workflow.  All applicable approver ids are reset
        /// and the requestor must resubmit the work for approval to be processed again.
        /// </summary>
        public virtual void Reject(User approver, string comments)
        {
            // When no request is open, nothing happens and no event is logged.
            if (IsApprovalRequested)
            {
                IsApprovalRequested = false;
                _approvedByIds.Clear();

                AddWorkflowEvent(WorkflowEventType.Rejected, approver, comments);
            }
        }

        /// <summary>
        /// Closes the request and logs an Approved event with an empty comment, but adds nothing to
        /// _approvedByIds.
        /// </summary>
        public virtual void AutoApprove(User approver)
        {
            if (IsApprovalRequested)
            {
                IsApprovalRequested = false;

                AddWorkflowEvent(WorkflowEventType.Approved, approver, string.Empty);
            }
        }

        public virtual bool Approve(User approver, string comments)
        {
            // The Any path returns true when the approval succeeded or no request was open. The
            // serial path returns true only when the final approval completes the workflow.
            return ApprovalType == WorkflowApprovalType.Any ? ApproveSimple(approver, comments) : ApproveSerial(approver, comments);
        }

        public virtual void Cancel(User canceledBy, string comments)
        {
            // Only logs the cancellation. IsApprovalRequested and the recorded approvals are left
            // unchanged.
            AddWorkflowEvent(WorkflowEventType.Canceled, canceledBy, comments);
        }

        public override bool Equals(object obj)
        {
            var workflow = obj as Workflow;
            if (workflow == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Compares every stored field. The approvals and the events are compared as lists.
            return ApprovalType == workflow.ApprovalType &&
                ConfigurationName == workflow.ConfigurationName &&
                EqualsHelpers.ListEquals(ApproverIds, workflow.ApproverIds) &&
                EqualsHelpers.ListEquals(_approvedByIds, workflow._approvedByIds) &&
                EqualsHelpers.ListEquals(WorkflowEvents, workflow.WorkflowEvents) &&
                RequestorId == workflow.RequestorId &&
                RequestorName == workflow.RequestorName &&
                RequestorEmail == workflow.RequestorEmail &&
                IsApprovalRequested == workflow.IsApprovalRequested;
        }

        public override int GetHashCode()
        {
            var approverIdHash = HashHelper.GetHashCode<Guid>(ApproverIds);

            var eventHash = HashHelper.GetHashCode<WorkflowEvent>(WorkflowEvents);

            var approvedByIdHash = HashHelper.GetHashCode<Guid>(_approvedByIds);

            // Combines the same fields that Equals compares, so workflows that are equal also get
            // equal hashes.
            return HashHelper.GetHashCode(
                HashHelper.GetHashCode(HashHelper.GetHashCode(approverIdHash, eventHash, approvedByIdHash),
                    ApprovalType, ConfigurationName, RequestorId, RequestorName, RequestorEmail),
                IsApprovalRequested);
        }

        public override void Assign(object source)
        {
            if (this == source)
                return;
            base.Assign(source);

            var sourceWorkflow = (Workflow)source;
            ApprovalType = sourceWorkflow.ApprovalType;
            ConfigurationName = sourceWorkflow.ConfigurationName;

            RequestorId = sourceWorkflow.RequestorId;
            RequestorName = sourceWorkflow.RequestorName;
            RequestorEmail = sourceWorkflow.RequestorEmail;

            IsApprovalRequested = sourceWorkflow.IsApprovalRequested;

            // When Cloning is set, the lists are copied. Otherwise _approvedByIds takes the
            // source's list instance itself, so approvals added later to either workflow show up
            // in both.
            ApproverIds = Cloning ? new List<Guid>(sourceWorkflow.ApproverIds) : sourceWorkflow.ApproverIds;
            _approvedByIds = Cloning ? new List<Guid>(sourceWorkflow._approvedByIds) : sourceWorkflow._approvedByIds;

            WorkflowEvents = Cloning ? this.CloneEnumerable(sourceWorkflow.WorkflowEvents) : sourceWorkflow.WorkflowEvents;
        }

        protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
                // Adds the workflow's events to the base class's dependent items, so they are
                // handed on together with this workflow.
                var list = new List<ILevel>(base.DependentPersistentItems);
                list.AddRange(WorkflowEvents);
                return list;
			}
		}

        private void AddWorkflowEvent(WorkflowEventType eventType, User user, string comments)
        {
            // The user must be non-null. The timestamp is taken in UTC when the event is created.
            var newEvent = new WorkflowEvent
            {
                Comments = comments,
                UserId = user.UniqueId,
                UserName = user.Name,
                UserDescription = user.Description,
                WhenUtc = DateTime.UtcNow,
                EventCode = eventType
            };

            _workflowEvents.Add(newEvent);

            // Uses the same label as the WorkflowEvents setter, because adding to the list
            // directly skips ProcessListChange.
            MarkChanged("Workflow events");
        }

        /// <summary>
        /// AnyOne path: only a listed approver or an administrator may approve; anyone else gets
        /// false. The method returns true when no request was open.
        /// </summary>
        private bool ApproveSimple(User approver, string comments)
        {
            // When no request is open, the result is true and no state changes. Otherwise an
            // administrator succeeds, and so does a listed approver as long as no approval is
            // recorded yet.
            var result = !IsApprovalRequested || approver.IsAdministrator || IsCurrentApprover(approver);
            if (IsApprovalRequested && result)
            {
                IsApprovalRequested = false;
                _approvedByIds.Add(approver.UniqueId);

                AddWorkflowEvent(WorkflowEventType.Approved, approver, comments);
            }

            return result;
        }
        private bool ApproveSerial(User approver, string comments)
        {
            var result = false;
            if (IsApprovalRequested)
            {
                // An administrator approving out of turn still fills the current position, so the
                // next approver moves forward by one.
                if (approver.IsAdministrator || IsCurrentApprover(approver))
                {
                    _approvedByIds.Add(approver.UniqueId);

                    // Example with two approvers: after the first approval the Count is 1, which
                    // is not 2, so the result is false and the request stays open. The second
                    // approval makes the Count 2, so the result is true and the request closes.
                    result = _approvedByIds.Count == ApproverIds.Count();

                    IsApprovalRequested = !result;

                    AddWorkflowEvent(WorkflowEventType.Approved, approver, comments);
                }
                // just drop approval requests when not at top of list of approval ids
            }
            return result;
        }

        private WorkflowEvent LastApprovedOrRejectedEvent
        {
            get
            {
                // Returns null when the log holds no Approved or Rejected event.
                return WorkflowEvents.LastOrDefault(x => x.EventCode == WorkflowEventType.Approved || x.EventCode == WorkflowEventType.Rejected);
            }
        }
    }
}
