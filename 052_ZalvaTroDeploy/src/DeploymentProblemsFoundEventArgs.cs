using System;
using System.Collections.Generic;
using ZalvaTro.Deploy.DeploymentProblems;

namespace ZalvaTro.Deploy
{
    /// <summary>
    /// Event data used during Deployment Problem processing.
    /// I.e. while downloading content and the Deployment Controller detects a problem.
    /// This is a means to accumulate multiple problems in a single pass (most of which don't actually require the downloader to stop to correct the problem).
    /// </summary>
    public class DeploymentProblemsFoundEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the deployment problems were found.
        /// </summary>
        public readonly IEnumerable<DeploymentProblemInfo> DeploymentProblems;

        /// <summary>
        /// Gets or sets a value indicating whether an attempt was ready to attempt downloading.
        /// If the deployment problems should be attempted to be resolved in an unattended mode,
        /// set this value to False before returning from the event.
        /// </summary>
        public readonly bool UserInterventionRequired;

        /// <summary>
        /// Gets a flag indicating that a fatal error occurred.
        /// This should be take as if an exception were throw.
        /// Any allocated resources should be freed.
        /// In most obvious cases, a deployment will stop OR re-attempt to reconnect.
        /// </summary>
        public readonly bool FatalError;

        /// <summary>
        /// Settable by handlers, unlike the readonly fields.
        /// </summary>
        public bool IsWebSign { get; set; }

        /// <summary>
        /// Construct and instance of this event data.
        /// </summary>
        /// <param name="problems">Deployment problem that were found, if any.  May be an empty list.</param>
        /// <param name="userInterventionRequired">Determine whether the downloader can move on and handle the problem (if un-attended anyway),
        /// or it should pause to allow the caller to process the problem(s).
        ///  Typically this will be false for problems detected in <see cref="DeploymentProcess.PreProcessConnection"/> when the calling application doesn't process those problems,
        /// and true for problems detected in other phases of the <see cref="DeploymentProcess"/>, unless this problem is one for which a calling application wishes to
        /// handle in an unattended (or automated) mode. I.E. <see cref="ChecksumMismatchException"/> and <see cref="RemovePreviouslyPublishedContent"/>.
        /// </param>
        /// <param name="fatalError">Indicate whether a fatal error has occurred while attempting to process
        /// deployment problems. I.E. <see cref="RemotePlayerIsNotReady"/> while closing the remote pack stream.</param>
        public DeploymentProblemsFoundEventArgs(IEnumerable<DeploymentProblemInfo> problems, bool userInterventionRequired, bool fatalError)
        {
            // Copies the sequence so later changes to the caller's collection do not show here;
            // null problems throws.
            this.DeploymentProblems = new List<DeploymentProblemInfo>(problems);
            this.UserInterventionRequired = userInterventionRequired;
            this.FatalError = fatalError;
        }
    }
}
