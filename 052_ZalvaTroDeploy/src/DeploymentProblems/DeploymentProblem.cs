/*
 * Models one problem found before deploying content to a player, together with the resolutions a
 * user can choose from. Subclasses fill the protected _possibleResolutions list in their
 * constructors and override Description, Severity and GetDisplayParameters. Callers pick a
 * resolution through SetResolution or SelectedResolution, and both store an index into
 * PossibleResolutions. Until one is chosen the index stays -1 and SelectedResolution returns null.
 */
using ContentManager.DataModel;
using System.Collections.Generic;

using ZalvaTro.Download.Deployment;
using ZalvaTro.Download.Context;
using ZalvaTro.Deploy.DeploymentResolutions;

namespace ZalvaTro.Deploy.DeploymentProblems
{
    public abstract class DeploymentProblem
    {
        public DeploymentData DeploymentData { get; }

        /// <summary>
        /// Looked up from DeploymentData on each read; null when the problem was built without
        /// deployment data, unless a subclass overrides this.
        /// </summary>
        public virtual Machine TargetPlayer
        {
            get
            {
                if (DeploymentData != null)
                    return DeploymentData.FindMachine();
                return null;
            }
        }

        /// <summary>
        /// True only with two or more resolutions; a problem with one resolution, or none, needs no
        /// choice from the user.
        /// </summary>
        public virtual bool IsUserInterventionRequired
        {
            get { return _possibleResolutions != null && _possibleResolutions.Count > 1; }
        }
        
        public DynamicUrl SourceDynamicUrl { get; }

		/// <summary>
		/// Chains to the full constructor with no source level and no source URL.
		/// </summary>
		public DeploymentProblem(DeploymentData deploymentData, PathIterator pathIterator, IPlayerContext context) : this(deploymentData, pathIterator, context, null, null)
		{
		}
		public DeploymentProblem(DeploymentData deploymentData, PathIterator pathIterator, IPlayerContext context, ILevel source, DynamicUrl sourceDynamicUrl = null)
        {
            DeploymentData = deploymentData;
            _pathIterator = pathIterator;
            _context = context;
            SourceDynamicUrl = sourceDynamicUrl;
            _source = source;
        }

        private readonly PathIterator _pathIterator;

        private readonly IPlayerContext _context;

        protected readonly IList<DeploymentResolution> _possibleResolutions = new List<DeploymentResolution>();

        /// <summary>
        /// -1 means no resolution is chosen; otherwise it is an index into PossibleResolutions.
        /// </summary>
        protected int _selectedResolutionIndex = -1;

        public virtual IList<DeploymentResolution> PossibleResolutions
        {
            get { return _possibleResolutions; }
        }

        public virtual DeploymentResolution SelectedResolution
        {
            get 
            {
                if (_selectedResolutionIndex < 0)
                    return null;
                return this.PossibleResolutions[_selectedResolutionIndex];
            }
            // IndexOf returns -1 for a resolution not in the list, so assigning one (or null)
            // clears the selection.
            set { _selectedResolutionIndex = this.PossibleResolutions.IndexOf(value); }
        }

        private readonly ILevel _source;

        public ILevel Source { get { return _source; } }


        public virtual string SourceText
        {
            get
            {
                ILevel source = this.Source;
                return DataModelUtil.DisplayNameForLevel(source) + ": " + source.Name;
            }
        }

        /// <summary>
        /// Empty by default; subclasses return the values shown alongside their message.
        /// </summary>
        public virtual IList<string> GetDisplayParameters()
        {
            return new List<string>();
        }

        /// <summary>
        /// An out-of-range index only logs a warning and leaves the current selection unchanged;
        /// for example, index 2 with two resolutions logs min=0, max=2.
        /// </summary>
        public void SetResolution(int resolutionIndex)
        {
            if (resolutionIndex >= 0 && resolutionIndex < this.PossibleResolutions.Count)
            {
                this.SelectedResolution = this.PossibleResolutions[resolutionIndex];
            }
            else
            {
                Logging.Logger.WarnFormat("DeploymentProblem.SetResolutions has an invalid index {0} (min=0, max={1})", resolutionIndex, this.PossibleResolutions.Count);
            }
        }
              

        public virtual string Description { get { return string.Empty; } }

        public virtual string Details { get { return string.Empty; } }

        public virtual int Severity { get { return 0; } }

    }
}
