using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ZalvaTro.Deploy.DeploymentProblems;

namespace ZalvaTro.Deploy
{
	public interface IServerDeploymentPublisher : IDisposable
	{
		/// <summary>
		/// Pairs the connection details of the server being deployed to with an int reported
		/// alongside them.
		/// </summary>
		Tuple<SftpConnectionProperties,int> CurrentRemoteServerInfo { get; }
		DeploymentState CurrentState { get; }
		IEnumerable<string> FileNamesToUpload { get;}
		bool IsDisposed { get; set; }

		/// <summary>
		/// Resumes a deployment that has paused, for example after ProblemsFound was raised.
		/// </summary>
		void ContinueDeploy();
		/// <summary>
		/// Problems found before deployment are passed in, keyed by Guid, so they can be reported
		/// together with problems found during the run.
		/// </summary>
		void DeployToRemoteMachines(IEnumerable<DeploymentData> deploymentDataList, IDictionary<Guid, DeploymentProblem> predeploymentProblems);

		event EventHandler Completed;
		event EventHandler<DeploymentCompleteEventArgs> DeploymentComplete;
		event EventHandler<DeploymentFileTransferProgressEventArgs> FileTransferProgress;
		event EventHandler<DeploymentProblemsFoundEventArgs> ProblemsFound;
		event EventHandler<DeploymentProgressEventArgs> Progress;
	}
}
