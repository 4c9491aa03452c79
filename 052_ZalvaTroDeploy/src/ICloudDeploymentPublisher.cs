using System;
using System.Collections.Generic;

using ContentManager.DataModel;
using ZalvaTro.Deploy.DeploymentProblems;
using ZalvaTro.Download;

namespace ZalvaTro.Deploy
{
	/// <summary>
	/// Supports the deployment of content between computers and the cloud.
	/// </summary>
	public interface ICloudDeploymentPublisher
	{
		/// <summary>
		/// Raised when the publishing process completes.
		/// </summary>
		event EventHandler Completed;

		/// <summary>
		/// Raised when the publishing process completes with more information about what was actually deployed, if available.
		/// </summary>
		event EventHandler<DeploymentCompleteEventArgs> DeploymentComplete;
		
		/// <summary>
		/// Raised when the publishing process encounters problems.
		/// </summary>
		event EventHandler<DeploymentProblemsFoundEventArgs> ProblemsFound;
		
		/// <summary>
		/// Raised when the publishing process makes progress
		/// </summary>
		event EventHandler<DeploymentProgressEventArgs> Progress;

		/// <summary>
		/// Gets a value representing the current deployment state and stage.
		/// </summary>
		DeploymentState				CurrentState	{ get; }
		
		/// <summary>
		/// Deploys all of the specified files to their associated remote locations.
		/// </summary>
		/// <param name="deploymentDataList">Specifies the list of sets of files to be deployed.</param>
		/// <param name="predeploymentProblems">Specifies the collection of predeployment problems.</param>
		void						Deploy							(IEnumerable<DeploymentData> deploymentDataList, IDictionary<Guid, DeploymentProblem> predeploymentProblems);

		/// <summary>
		/// Cancels the publishing process.
		/// </summary>
		/// <seealso cref="Completed"/>
		void						Cancel			();

		/// <summary>
		/// Continues the deployment process following the successful deployment of apps or templates.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This method is supported for the Player and other deployment implementations where the locations
		/// for the files to be deployed is not defined by the DeploymentData objects passed to <see cref="Deploy"/>.
		/// </para>
		/// <para>
		///
		/// The cloud deployer calls this when items are ready to be deployed.
		///
		/// </para>
		/// </remarks>
		/// <seealso cref="Progress">DeploymentProgressEvent.Closed may be called from this method, not the Progress.</seealso> 
		void						ContinueDeploy	();
	}
}
