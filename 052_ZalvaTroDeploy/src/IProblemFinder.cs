using System;
using System.Collections.Generic;

using ZalvaTro.Deploy.DeploymentProblems;

namespace ZalvaTro.Deploy
{
	/// <summary>
	/// Defines the interface for an object capable of checking for deployment problems.
	/// </summary>
	/// <seealso href="!:../../ContentManager/Download/Help/Deployment_Architecture.htm">Deployment Architecture</seealso>
	/// <seealso cref="ProblemFinder"/>
	public interface IProblemFinder : IDisposable 
	{
		/// <summary>
		/// Raised when the object begins checking a MachineDeploymentData object for problems.
		/// </summary>
		event EventHandler<ProblemFinderCheckingMachineEventArgs> CheckingMachine;

		/// <summary>
		/// Raised when the problem finder completes.
		/// </summary>
		event EventHandler Completed;
		
		/// <summary>
		/// Raised whenever a file is downloaded.
		/// </summary>
		event EventHandler<ZalvaTro.Download.DynamicUrlDownloaderProgressEventArgs> FileDownloadProgress;

		
		/// <summary>
		/// Gets the collection of all problems.
		/// </summary>
		List<DeploymentProblem>		AllProblems						{ get; }

		/// <summary>
		/// Gets or sets the handle to an optional window.
		/// </summary>
		/// <value>The handle to a Win32 window.</value>
		nint						Handle							{ get; set; }

		/// <summary>
		/// Gets a value indicating whether the instance has been disposed.
		/// </summary>
		bool						IsDisposed						{ get; }

		/// <summary>
		/// Gets the collection of problems concerning missing content.
		/// </summary>
		List<DeploymentProblem>		MissingContentProblems			{ get; }

		/// <summary>
		/// Gets a value indicating whether multiple deployment solutions exist for one or more listed problems.
		/// </summary>
		/// <value>True if multiple deployment solutions exist for one or more listed problems; otherwise, false.</value>
		bool						MultiplePossibleResolutionsExist{ get; }

		/// <summary>
		/// Gets a value indicating whether no computer has been configured.
		/// </summary>
		bool						NoComputerConfigured			{ get; }

		/// <summary>
		/// Gets the total problem count.
		/// </summary>
		int							TotalProblemCount				{ get; }

		/// <summary>
		/// Gets the collection of problems concerning machines not yet configured.
		/// </summary>
		List<DeploymentProblem>		UnconfiguredMachineProblems		{ get; }

		/// <summary>
		/// Gets a value indicating whether the deployment should be allowed to continue processing to the next stage, assuming other stage completion requirements are met.
		/// </summary>
		/// <param name="dataHelper">Specifies an object capable of resolving markup and data.</param>
		bool						BehaviorCanBePersisted(ContentManager.DataModel.IDataLookupHelper dataHelper);

		/// <summary>
		/// Cancels the scanning process.
		/// </summary>
		/// <seealso cref="Completed"/>
		/// <seealso cref="Start"/>
		void						Cancel		();

		/// <summary>
		/// Starts the problem-finder operation.
		/// </summary>
		/// <seealso cref="Cancel"/>
		/// <seealso cref="Completed"/>
		void						Start		();
	}
}
