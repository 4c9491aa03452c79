/*
 * Pairs a WorkflowMessageType with a description string; both are set once in the constructor and
 * only read afterwards.
 */
using ContentManager.DataModel;

namespace ContentManager.UI.Workflow
{
    public class WorkflowMessageTypeViewModel
    {
        public WorkflowMessageTypeViewModel(WorkflowMessageType messageType, string messageTypeDescription )
        {
            MessageType = messageType;
            MessageTypeDescription = messageTypeDescription;
        }

        public WorkflowMessageType MessageType { get; private set; }
        public string MessageTypeDescription { get; private set; }

    }
}
