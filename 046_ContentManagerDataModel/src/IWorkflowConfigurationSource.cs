/*
 * Settable workflow configuration string, plus a check whether one is in use.
 */
namespace ContentManager.DataModel {
	public interface IWorkflowConfigurationSource {
		string WorkflowConfiguration {
			get;
			set;
		}

		bool IsWorkflowConfigurationInUse(string workflowConfiguration);
	}
}
