/*
 * Deployment status severity: Success (zero), Warning, Error, then Finale.
 */
namespace ContentManager.UI.ViewModels.Deployment;

public enum DeploymentStatusLevel
{
   Success = 0,
   Warning,
   Error,
   Finale
}
