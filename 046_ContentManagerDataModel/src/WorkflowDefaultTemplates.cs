/*
 * Builds, once and in a static constructor, a subject and a body text for five workflow message
 * types, and returns them by type. Bodies are assembled from shared pieces (greeting, item name
 * line, comments line, closing) and contain brace placeholders such as {ItemName} for the caller
 * to fill in. Asking for a type with no template returns an empty string.
 */
using System.Collections.Generic;
using System.Text;
using System;

namespace ContentManager.DataModel
{
    public static class WorkflowDefaultTemplates
    {
        static WorkflowDefaultTemplates()
        {
            _templates = new Dictionary<WorkflowMessageType, Tuple<string, string>>();

            var bodyBuilder = NewBodyTemplate();
            // The placeholder is passed as a format argument so its braces reach the text
            // literally; putting "{SubmitterName}" inside the format string itself would make
            // AppendFormat throw a FormatException.
            bodyBuilder.AppendFormat("{0} has requested your approval for the following item:", "{SubmitterName}");
            bodyBuilder.AppendLine();
            bodyBuilder.AppendLine();
            AddItemName(bodyBuilder);
            AddComments(bodyBuilder);
            bodyBuilder.AppendLine("Please approve or reject this item.");
            bodyBuilder.AppendLine();
            AddEnding(bodyBuilder);
            // Item1 is the subject and Item2 the body. The resulting body reads: "Hello,", blank
            // line, the request sentence, blank line, "Item Name: {ItemName}", blank line,
            // "Comments: {Comments}", blank line, the approve-or-reject line, blank line, "Thank
            // you,".
            _templates[WorkflowMessageType.ApprovalRequested] = new Tuple<string, string>("Approval Request", bodyBuilder.ToString());

            bodyBuilder = NewBodyTemplate();
            bodyBuilder.AppendFormat("Your approval request has been approved by {0}.", "{ApproverName}");
            bodyBuilder.AppendLine();
            // The interim body names two people: {ApproverName} who just approved and
            // {NextApproverName} who is next.
            bodyBuilder.AppendFormat("Status will remain in Approval Pending pending review and approval by {0}.", "{NextApproverName}");
            bodyBuilder.AppendLine();
            bodyBuilder.AppendLine();
            AddItemName(bodyBuilder);
            AddComments(bodyBuilder);
            AddEnding(bodyBuilder);
            _templates[WorkflowMessageType.ApprovedInterim] = new Tuple<string, string>("Approval Received", bodyBuilder.ToString());

            bodyBuilder = NewBodyTemplate();
            // The final-approval body has no comments section.
            bodyBuilder.AppendLine("Your approval request has been approved by all approvers.");
            bodyBuilder.AppendLine();
            AddItemName(bodyBuilder);
            AddEnding(bodyBuilder);
            _templates[WorkflowMessageType.ApprovedFinal] = new Tuple<string, string>("Final Approval", bodyBuilder.ToString());

            bodyBuilder = NewBodyTemplate();
            bodyBuilder.AppendFormat("Your approval request has been rejected by {0}.", "{ApproverName}");
            bodyBuilder.AppendLine();
            bodyBuilder.AppendLine();
            AddItemName(bodyBuilder);
            AddComments(bodyBuilder);
            AddEnding(bodyBuilder);
            _templates[WorkflowMessageType.Rejected] = new Tuple<string, string>("Approval Rejected", bodyBuilder.ToString());
            
            bodyBuilder = NewBodyTemplate();
            bodyBuilder.AppendFormat("{0} has canceled the approval for the following item:", "{SubmitterName}");
            bodyBuilder.AppendLine();
            bodyBuilder.AppendLine();
            AddItemName(bodyBuilder);
            AddComments(bodyBuilder);
            AddEnding(bodyBuilder);
            _templates[WorkflowMessageType.Canceled] = new Tuple<string, string>("Approval Request Canceled", bodyBuilder.ToString());
        }
        /// <summary>
        /// Filled only by the static constructor and never changed afterwards.
        /// </summary>
        private static readonly Dictionary<WorkflowMessageType, Tuple<string, string>> _templates;

        public static string SubjectForEvent(WorkflowMessageType wfMessage)
        {
            return FetchTemplate(wfMessage, true);
        }

        public static string BodyForEvent(WorkflowMessageType wfMessage)
        {
            return FetchTemplate(wfMessage, false);
        }

        private static string FetchTemplate(WorkflowMessageType wfMessage, bool isSubject)
        {
            var result = string.Empty;
            // Types without an entry give an empty string instead of throwing.
            if (_templates.ContainsKey(wfMessage))
            {
                Tuple<string, string> template = _templates[wfMessage];
                result = isSubject ? template.Item1 : template.Item2;
            }
            return result;
        }

        private static StringBuilder NewBodyTemplate()
        {
            var bodyTextBuilder = new StringBuilder();

            bodyTextBuilder.AppendLine("Hello,");
            bodyTextBuilder.AppendLine();

            return bodyTextBuilder;
        }

        private static void AddItemName(StringBuilder builder)
        {
            // Each section ends with a blank line, so the sections stay separated when they are
            // joined.
            builder.AppendFormat("Item Name: {0}", "{ItemName}");
            builder.AppendLine();
            builder.AppendLine();
        }

        private static void AddComments(StringBuilder builder)
        {
            builder.AppendFormat("Comments: {0}", "{Comments}");
            builder.AppendLine();
            builder.AppendLine();
        }

        private static void AddEnding(StringBuilder builder)
        {
            builder.AppendLine("Thank you,");
        }
    }
}
