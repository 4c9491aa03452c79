using System.IO;
using ContentManager.DataModel;
using ZalvaTro.Base;

namespace ZALVATRO.ContentPlayerTasks
{
    /// <summary>
    /// Converts a "cloud" channel package into a deployment. The cloud channel format is not in
    /// the tree (no part describes it), so such a package is refused as unreadable; "standard"
    /// channel packages (DeploymentData XML) do not come here.
    /// </summary>
    internal class CloudDeploymentConverter
    {
        public DeploymentData Convert(string cloudChannelData, SizeI deploymentSize)
        {
            throw new InvalidDataException("Cloud channel packages cannot be read: their format is not known here.");
        }
    }
}
