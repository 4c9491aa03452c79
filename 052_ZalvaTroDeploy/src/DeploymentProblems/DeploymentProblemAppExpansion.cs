/*
 * Reports that an app scheduled on a sign could not be expanded, using the scheduled app as its
 * source level and the app's dynamic URL as its location. No deployment data is passed to the
 * base, so the target player comes from the constructor argument instead. Its only resolution is
 * to ignore the problem.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ZalvaTro.Deploy.DeploymentResolutions;
using System;
using System.Collections.Generic;

namespace ZalvaTro.Deploy.DeploymentProblems
{
    /// <summary>
    /// Reported when the deployer is unable to expand an app.
    /// </summary>
    public class DeploymentProblemAppExpansion : DeploymentProblem
    {
        public override Machine TargetPlayer
        {
            get { return _targetPlayer; }
        }

        public DeploymentProblemAppExpansion(ScheduledSignApp schApp, Machine targetPlayer) : base(null, null, null, schApp, schApp.App.DynamicUrl)
        {
            _targetPlayer = targetPlayer;
            _sourceLocation = schApp.App.DynamicUrl;

            // A single Ignore resolution with no source file, so resolving it just marks success;
            // with one option, IsUserInterventionRequired stays false.
            _possibleResolutions.Add(new DeploymentResolutionIgnore(null, null, null, null));
        }

        private Machine _targetPlayer;
        private DynamicUrl _sourceLocation;

        public override int Severity { get { return 9; } }

        public override string Description
        {
            get
            {
                return "The app \"" + this.Source.Name + "\" at" + Environment.NewLine + Environment.NewLine +
                    _sourceLocation + Environment.NewLine + Environment.NewLine + "could not be downloaded.";
            }
        }

        public override string ToString()
        {
            return "The app could not be expanded.";
        }

        /// <summary>
        /// Returns the app name followed by its URL, in that order.
        /// </summary>
        public override IList<string> GetDisplayParameters()
        {
            var parameters = new List<string>();
            parameters.Add(this.Source.Name);
            parameters.Add(this._sourceLocation.ToString());
            return parameters;
        }
    }
}
