using System;
using ZalvaTro.Deploy.DeploymentProblems;

namespace ZalvaTro.Deploy
{
    /// <summary>
    /// Progress of one deployment problem's resolution.
    /// </summary>
    public class DeploymentProblemProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Contain information about the deployment problem being progressed.
        /// </summary>
        public readonly DeploymentProblemInfo Problem;

        /// <summary>
        /// Has the executable ran yet?
        /// </summary>
        public readonly bool HasExecuted;

        /// <summary>
        /// Flag indicating the problem that needs correcting is to ignore the archive file.
        /// I.E. <see cref="RemovePreviouslyPublishedContent"/> or <see cref="ChecksumMismatchException"/>.
        /// Helpful to create special UI view.
        /// </summary>
        public readonly bool IsIgnoreResolution;

        /// <summary>
        /// Whether the problem's resolution succeeded.
        /// </summary>
        public readonly bool Success;

        /// <summary>
        /// Information message about the progress.
        /// </summary>
        public readonly string Message;

        /// <summary>
        /// The percent complete (0..100) of this problem, to date.  If it hasn't executed, will be 0; if it has executed, it will be updated with this property, but
        /// there is no way to know any percentage during execution.  Regardless, the caller can still use the value of HasExecuted to display the progress bar
        /// as moving slightly to indicate the job is working.  The bar can then be jumped ahead to View this.PercentComplete when the job has executed.
        /// </summary>
        public readonly int PercentComplete;

        /// <summary>
        /// Construct a progress event with the desired properties.
        /// </summary>
        /// <param name="problem">The problem being progressed.</param>
        /// <param name="hasExecuted">Flag indicating whether the problem being progressed has been executed.</param>
        /// <param name="isIgnoreResolution">This progress is associated with a problem that the user is attempting to ignore.
        ///     If running in interactive mode, use this flag to alter the message indicating that the ignored problem will 
        ///     be added back to the earlier queue and be reset to a "Resolve" mode, waiting for this processor to be called.</param>
        /// <param name="success">Indicate whether the <see cref="Problem"/> .</param>
        /// <param name="message">Information message appropriate to the current progress state.</param>
        /// <param name="percentComplete"></param>
        public DeploymentProblemProgressEventArgs(DeploymentProblemInfo problem, bool hasExecuted, bool isIgnoreResolution, bool success, string message, int percentComplete)
        {
            // PercentComplete is 0 until the problem has executed; it carries no value during
            // execution, so HasExecuted is what shows work is under way.
            Problem = problem;
            HasExecuted = hasExecuted;
            PercentComplete = percentComplete;
            IsIgnoreResolution = isIgnoreResolution;
            Success = success;
            Message = message;
        }
    }
}
