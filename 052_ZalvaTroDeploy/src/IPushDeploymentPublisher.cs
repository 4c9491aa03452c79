using System;
using System.Collections.Generic;

using ContentManager.DataModel;

using ZalvaTro.Deploy.DeploymentProblems;
using ZalvaTro.Download;


namespace ZalvaTro.Deploy
{
	/// <summary>
	/// Supports the deployment of content between computers and servers.
	/// </summary>
	/// <seealso cref="DeploymentPublisher"/>
	public interface IPushDeploymentPublisher : IDisposable
	{
		/// <summary>
		/// Raised when the publishing process completes.
		/// </summary>
		event EventHandler					Completed;

		/// <summary>
		/// Raised when the publishing process completes with more information about what was actually deployed, if available.
		/// </summary>
		event EventHandler<DeploymentCompleteEventArgs> DeploymentComplete;
		
		/// <summary>
		/// Raised when the publishing process encounters an error.
		/// </summary>
		event EventHandler<DeploymentErrorEventArgs> Error;
		
		/// <summary>
		/// Raised when the publishing process makes progress transferring a file.
		/// </summary>
		event EventHandler<DeploymentFileTransferProgressEventArgs> FileTransferProgress;
		
		/// <summary>
		/// Raised when the publishing process encounters a problem.
		/// </summary>
		event EventHandler<DeploymentProblemProgressEventArgs> ProblemProgress;
		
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
		/// Gets a value indicting whether the instance has been disposed.
		/// </summary>
		bool						IsDisposed		{ get; set; }


		/// <summary>
		/// Gets a value indicating whether the deployment should be allowed to continue processing to the next stage,
		/// assuming other stage completion requirements are met.
		/// </summary>
		/// <returns></returns>
		bool						BehaviorCanBePersisted			();

		/// <summary>
		/// Deploys all of the specified files to their associated remote locations.
		/// </summary>
		/// <param name="deploymentDataList">Specifies the list of sets of files to be deployed.</param>
		/// <param name="predeploymentProblems">Specifies the collection of predeployment problems.</param>
		void						DeployToLocalMachines			(IEnumerable<DeploymentData> deploymentDataList, IDictionary<Guid, DeploymentProblem> predeploymentProblems);

		/// <summary>
		/// Persists the selections of problem resolutions.
		/// </summary>
		/// <returns></returns>
		bool						PersistBehavior					();

		/// <summary>
		/// Assigns the resolutions selected by IProblemResolver users.
		/// </summary>
		/// <param name="resolutionIndices">Specifies the collection of ProblemResolver.ResolutionOptions indices.</param>
		void						SetResolutions					(System.Collections.Generic.IList<int> resolutionIndices);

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
		/// for the files to be deployed is not defined by the DeploymentData objects passed to <see cref="DeployToLocalMachines"/>.
		/// </para>
		/// <para>
		///
		/// In the case of the player, the DeploymentData in <see cref="DeployToLocalMachines"/> will contain
		/// AppInstallationInfo objects that will act on local install directories to the player. When the player
		/// is done installing an app and its dependencies then it will call this method to execute the code
		/// normally executed when the DeploymentData objects referred to remote servers.
		///
		/// See also the Deploy.exe command line tool and the DataHelper.DeployToPath - which uses the player
		/// to perform on-demand sign app deployment to a local directory.
		///
		/// </para>
		/// </remarks>
		/// <seealso cref="Progress">DeploymentProgressEvent.Closed may be called from this method, not the Progress.</seealso> 
		void						ContinueDeploy	();
	}
}
