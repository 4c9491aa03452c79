/*
 * Ranks deployment status from Success up to Error, plus Finale.
 */
namespace ContentManager.UI.Deployment
{
    public enum DeploymentStatusLevel
    {
        Success = 0,
        Warning = 1,
        Error = 2,
        Finale = 3
    }
}
