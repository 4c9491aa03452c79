using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ZalvaTro.Deploy.DeploymentProblems;
using ZalvaTro.Download;

namespace ZalvaTro.Deploy
{
	/// <summary>
	/// Checks content hash values against the manifest and collects the problems it finds.
	/// </summary>
	public interface IRemoteDeploymentHashValueWorker : IDisposable
	{
		IEnumerable<DeploymentProblem> AllProblems { get; }
		bool IsDisposed { get; }
		IEnumerable<ContentManifestInfo> ManifestAllContent { get; }

		void Start();

		/// <summary>
		/// Raised when the check finishes; AllProblems then holds whatever was found.
		/// </summary>
		event EventHandler Completed;
		event EventHandler<DynamicUrlDownloaderProgressEventArgs> FileDownloadProgress;
		event EventHandler<HashValueWorkerProgressChangedEventArgs> ProgressChanged;
	}
}
