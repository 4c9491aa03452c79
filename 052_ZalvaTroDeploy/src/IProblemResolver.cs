using System;

using ContentManager.DataModel;

namespace ZalvaTro.Deploy
{
	/// <summary>
	/// Defines the interface for an object capable of solving deployment problems.
	/// </summary>
	public interface IProblemResolver : IDisposable
	{
		/// <summary>
		/// Raised when the resolution process completes.
		/// </summary>
		event EventHandler Completed;


		/// <summary>
		/// Raised whenever the state of a deployment publisher changes.
		/// </summary>
		event EventHandler<ProblemResolverProgressEventArgs> ProgressChanged;


		/// <summary>
		/// Gets a value indicting whether errors occurred during the deployment process.
		/// </summary>
		bool				HadErrors	{ get; }


		/// <summary>
		/// Gets a value indicting whether the instance has been disposed.
		/// </summary>
		bool				IsDisposed	{ get; }

		/// <summary>
		/// Gets or sets the maximum number of simultaneous problem-resolution files that can occur.
		/// </summary>
		/// <value>The maximum number of simultaneous problem-resolution files that can occur.</value>
		int					MaxWorkers	{ get; set; }

		/// <summary>
		/// Gets the problem count.
		/// </summary>
		int					TotalProblemCount		{ get; }


		/// <summary>
		/// Persists the resolution behavior from the ormation selected by the user
		/// so that it applies toward future deployments for the applicable machines.
		/// </summary>
		void				PersistResolutionBehavior(IDataLookupHelper dataHelper);

		/// <summary>
		/// Starts the problem resolution operation.
		/// </summary>
		void				Start		();

		/// <summary>
		/// Cancels the operation.
		/// </summary>
		void				Cancel		();
	}
}
