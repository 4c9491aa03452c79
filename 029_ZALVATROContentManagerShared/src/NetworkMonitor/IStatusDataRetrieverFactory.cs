using System;
using System.Linq;
using ContentManager.DataModel;

namespace ZALVATRO.ContentManagerShared.NetworkMonitor
{
    /// <summary>
    /// Object capable of creating IStatusDataRetriever objects.
    /// </summary>
    public interface IStatusDataRetrieverFactory
    {
        /// <summary>
        /// Creates an IStatusDataRetriever that can retrieve both status and
        /// screenshot.
        /// </summary>
        /// <param name="isZalvatroServices">
        /// If true, then get a retriever that can retrieve from ZALVATRO Services.
        /// </param>
        /// <param name="deploymentType">
        /// Get a retriever that can speak the deployment type language.
        /// </param>
        /// <returns>
        /// Returns specified IStatusDataRetriever. Otherwise null if isZalvatroServices
        /// is false.
        /// </returns>
        IStatusDataRetriever GetStatusAndScreenshotRetriever(bool isZalvatroServices, MachineDeploymentType deploymentType);
    }
}
