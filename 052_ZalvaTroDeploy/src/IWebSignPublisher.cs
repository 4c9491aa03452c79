using System;
using System.Collections.Generic;
using ContentManager.DataModel;

namespace ZalvaTro.Deploy
{
	/// <summary>
	/// Publishes deployment data to web-based signs, reporting progress and problems.
	/// </summary>
	interface IWebSignPublisher
	{
		DeploymentState CurrentState { get; }

		void Publish(IEnumerable<DeploymentData> webSigns);

		event EventHandler Completed;
		event EventHandler<DeploymentCompleteEventArgs> DeploymentComplete;
		event EventHandler<DeploymentProblemsFoundEventArgs> ProblemsFound;
		event EventHandler<DeploymentProgressEventArgs> Progress;
		/// <summary>
		/// Cancel stops a paused publish; Continue resumes it.
		/// </summary>
		void Cancel();
		void Continue();
	}
}
