/*
 * Reports a player level whose scheduled items point at library items that do not exist, offering
 * Ignore as its only resolution while always requiring user intervention.
 */
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using ZalvaTro.Deploy.DeploymentResolutions;
using System.Collections.Generic;

namespace ZalvaTro.Deploy.DeploymentProblems
{
    public class DeploymentProblemCorruptScheduledItems : DeploymentProblem
    {
        public DeploymentProblemCorruptScheduledItems(
            DeploymentData deploymentData, ExternallyReferencedLevel level, IPlayerContext context) : 
                base(deploymentData, null, context, level, null)
        {
            this._possibleResolutions.Add(new DeploymentResolutionIgnore(deploymentData, null, null, context));
            this._level = level;
        }

        private ExternallyReferencedLevel _level;

        /// <summary>
        /// Overrides the base rule, which returns false for a single Ignore resolution, so the user
        /// is always asked.
        /// </summary>
        public override bool IsUserInterventionRequired
        {
            get { return true; }
        }

        public override string ToString()
        {
            return string.Format(
                "The player \"{0}\" has one or more scheduled items that reference a non-existing library item.", 
                this._level.Name);
        }

        /// <summary>
        /// Same text as ToString, built from the level name.
        /// </summary>
        public override string Description
        {
            get { return this.ToString(); }
        }

        /// <summary>
        /// Severity 4, compared with 0 in the base class and 9 for app expansion problems.
        /// </summary>
        public override int Severity { get { return 4; } }

        public override IList<string> GetDisplayParameters()
        {
            var parameters = new List<string>();
            parameters.Add(this._level.Name);
            return parameters;
        }
    }
}
