/*
 * Holds the approver list, approval type and self-approval setting that a Workflow copies when it
 * is created. Approvers are stored as WorkflowUser records. An id-only XML list is still accepted
 * on read but is never written, and setting WorkflowApprovers marks the data as converted. The
 * subject lookup methods choose their source by the data helper's cloud flag: a directory lookup
 * by id, or User objects built from the stored approver details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.DataModel.Security;
using ZalvaTro.Base;
using static Logging;

namespace ContentManager.DataModel
{
    public class WorkflowConfiguration
        : BaseLevel
    {
        private readonly List<WorkflowUser> _workflowApprovers = new List<WorkflowUser>();
        private WorkflowApprovalType _approvalType;
        private bool _isAutoSelfApprovalEnabled;

        [XmlIgnore]
        public virtual IEnumerable<Guid> WorkflowApproverIds
        {
            // A lazy projection: it is re-evaluated against the current approver list each time it
            // is enumerated.
            get { return _workflowApprovers.Select(x => x.UniqueId); }
        }

        public virtual bool HasMigratedApprovers { get; set; }
        [XmlArray("WorkflowApproverIds")]
        public virtual Guid[] SerializableWorkflowApproverIds
        {
            get
            {
                // Always empty, so the id-only form is never written; only the WorkflowApprovers
                // element carries approvers out.
                return Array.Empty<Guid>();
            }
            set
            {
                // Skipped once HasMigratedApprovers is true. If WorkflowApprovers is read first
                // during XML loading, this id list is ignored.
                if (HasMigratedApprovers) { return; }

                var approvers = new List<WorkflowUser>();
                if (value != null)
                {
                    // The WorkflowUser records created here carry only the id; name, description
                    // and email stay unset. A null array leaves the approvers unchanged.
                    approvers.AddRange(value.Select(id => new WorkflowUser { UniqueId = id }));  
                    WorkflowApprovers = approvers;
                }
            }
        }

        [XmlIgnore]
        public virtual IEnumerable<WorkflowUser> WorkflowApprovers
        {
            get
            {
                return _workflowApprovers;
            }
            set
            {
                this.ProcessListChange(_workflowApprovers, value, "Workflow approvers");
                // Any assignment, including a copy from Assign, marks the approvers as converted.
                HasMigratedApprovers = true;
            }
        }

        public IEnumerable<Subject> GetWorkflowApproversAsSubjects(IDataLookupHelper dataHelper)
        {
            var subjects = new List<Subject>();
            // A null Settings counts as not cloud, so each id is looked up through dataHelper.
            if (!(dataHelper.Settings?.IsZalvatroCloudDatabase ?? false))
            {
                foreach (var approverId in WorkflowApproverIds)
                {
                    var approver = dataHelper.FindSubject(approverId);
                    if (approver != null)
                    {
                        subjects.Add(approver);
                    }
                    else
                    {
                        // Approvers that cannot be found are logged and left out, so the result
                        // can be shorter than the approver list.
                        Logger.ErrorFormat("Approver cannot be found with id {0}", approverId);
                    }
                }
            }
            else
            {
                // No lookup is made here; each Subject is built from the details stored on the
                // WorkflowUser.
                subjects.AddRange(WorkflowApprovers.Select(x => WorkflowUserToSubject(x)));
            }

            return subjects;
        }

        public Subject GetWorkflowApproverAsSubject(Guid approverId, IDataLookupHelper dataHelper)
        {
            Subject subject = null;
            if (!(dataHelper.Settings?.IsZalvatroCloudDatabase ?? false))
            {
                // Returns whatever FindSubject returns, including null for an unknown id, without
                // logging.
                subject = dataHelper.FindSubject(approverId);
            }
            else
            {
                var wfUser = WorkflowApprovers.FirstOrDefault(x => x.UniqueId == approverId);
                if (wfUser != null)
                {
                    // Returns null when the id is not in WorkflowApprovers.
                    subject = WorkflowUserToSubject(wfUser);
                }
            }

            return subject;
        }

        [XmlArray("WorkflowApprovers")]
        public virtual WorkflowUser[] SerializableWorkflowApprovers
        {
            get
            {
                return WorkflowApprovers == null ? Array.Empty<WorkflowUser>() : WorkflowApprovers.ToArray();
            }
            set
            {
                WorkflowApprovers = value != null ? new List<WorkflowUser>(value) : null;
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

        [ExternalProperty("property_automaticSelfApprovalEnabled")]
        public virtual bool IsAutoSelfApprovalEnabled
        {
            get
            {
                return _isAutoSelfApprovalEnabled;
            }
            set
            {
                this.ProcessChange(ref _isAutoSelfApprovalEnabled, value, "Auto self approval");
            }
        }

        public virtual bool IsValid
        {
            // A configuration is valid when it lists at least one approver, whatever its approval
            // type.
            get { return WorkflowApprovers.Any(); }
        }


        public override bool Equals(object obj)
        {
            var workflow = obj as WorkflowConfiguration;
            if (workflow == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Name is compared, but Assign copies it only through base.Assign.
            return EqualsHelpers.ListEquals(WorkflowApprovers, workflow.WorkflowApprovers) &&
                ApprovalType == workflow.ApprovalType &&
                Name == workflow.Name &&
                IsAutoSelfApprovalEnabled == workflow.IsAutoSelfApprovalEnabled;
        }


        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(HashHelper.GetHashCode<WorkflowUser>(WorkflowApprovers), ApprovalType, Name, IsAutoSelfApprovalEnabled);
        }

        public override void Assign(object source)
        {
            if (this == source)
                return;
            base.Assign(source);

            var sourceConfiguration = (WorkflowConfiguration)source;
            // When Cloning is set, the list is copied, but the WorkflowUser objects inside it are
            // the same instances.
            WorkflowApprovers = Cloning ? new List<WorkflowUser>(sourceConfiguration.WorkflowApprovers) : sourceConfiguration.WorkflowApprovers;
            ApprovalType = sourceConfiguration.ApprovalType;
            IsAutoSelfApprovalEnabled = sourceConfiguration.IsAutoSelfApprovalEnabled;
        }

        private static Subject WorkflowUserToSubject(WorkflowUser wfUser)
        {
            // Builds a new User carrying only id, name, description and email.
            return new User
            {
                UniqueId = wfUser.UniqueId,
                Name = wfUser.Name,
                Description = wfUser.Description,
                EmailAddress = wfUser.EmailAddress
            };
        }
    }
}
