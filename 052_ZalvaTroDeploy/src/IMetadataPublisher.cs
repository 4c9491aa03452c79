using System;

using ZalvaTro.Download;


namespace ZalvaTro.Deploy
{
	/// <summary>
	/// Defines the interface for a component capable of publishing deployment metadata
	/// to remote locations defined by deployment data objects.
	/// </summary>
	/// <seealso cref="MetadataPublisher"/>
	/// <seealso href="!:../../ContentManager/Download/Help/Deployment_Architecture.htm">Deployment Architecture</seealso>
	/// <seealso href="!:../../ContentManager/PlayerShell/Help/Remote_Deployment.htm">Remote Deployment</seealso>
	public interface IMetadataPublisher : IDisposable
	{
		/// <summary>
		/// Raised when the publishing process completes.
		/// </summary>
		event EventHandler				Completed;

		/// <summary>
		/// Raised whenever a deployment XML file is uploaded to a remote location.
		/// </summary>
		event EventHandler<DynamicUrlDownloaderProgressEventArgs> FileUploadProgress;


		/// <summary>
		/// Raised whenever the state of a deployment publisher changes.
		/// </summary>
		event EventHandler<MetadataPublisherProgressEventArgs> ProgressChanged;


		/// <summary>
		/// Gets a value indicting whether errors occurred during the deployment process.
		/// </summary>
		bool                        HadErrors   { get; }

		/// <summary>
		/// Gets a value indicting whether the instance has been disposed.
		/// </summary>
		bool                        IsDisposed  { get; }


		/// <summary>
		/// Cancels the publishing process.
		/// </summary>
		/// <seealso cref="Start"/>
		/// <seealso cref="Completed"/>
		void                        Cancel  ();

		/// <summary>
		/// Starts the publishing process.
		/// </summary>
		/// <remarks>The <see cref="MetadataPublisher.Completed"/> event is raised when the process completes.</remarks>
		/// <seealso cref="Cancel"/>
		/// <seealso cref="Completed"/>
		void                        Start   ();
	}
}
