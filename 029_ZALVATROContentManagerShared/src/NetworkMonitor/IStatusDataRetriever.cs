using ContentManager.DataModel;
using ContentManager.Services;
using System.Collections.Generic;

namespace ZALVATRO.ContentManagerShared.NetworkMonitor
{
    /// <summary>
    /// Interface for retrieving status from a specific source.
    /// </summary>
    public interface IStatusDataRetriever
    {
        /// <summary>
        /// Retrieve status data.
        /// </summary>
        /// <param name="dataItemsToRetrieve">
        /// Which sets of data to retrieve.
        /// </param>
        /// <param name="connProps">
        /// Connection settings to origins of the status data.
        /// </param>
        /// <param name="statusDataRequests">
        /// The list of requests that carries request information.
        /// </param>
        /// <returns>
        /// A list of machine status results.
        /// </returns>
        IEnumerable<MachineStatusData> FetchStatusData(StatusDataItems dataItemsToRetrieve, SftpConnectionProperties connProps, IEnumerable<MachineStatusDataRequest> statusDataRequests);
    }
}
