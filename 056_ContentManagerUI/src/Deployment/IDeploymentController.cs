using ContentManager.DataModel;

namespace ContentManager.UI.Deployment
{
    /// <summary>
    /// What the main form asks of a deployment controller before it edits or deploys a level.
    /// </summary>
    public interface IDeploymentController
    {
        /// <summary>
        /// True when the user may deploy the level and its players are up to date; otherwise the
        /// reason has been shown and false is returned.
        /// </summary>
        bool CheckDeploy(ILevel level);
    }
}
