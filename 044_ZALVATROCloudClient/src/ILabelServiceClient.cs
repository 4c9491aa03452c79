using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVATRO.CloudClient.Labels;

namespace ZALVATRO.CloudClient;

/// <summary>
/// Reads device labels and label definitions. The first two calls return dictionaries keyed by
/// label name. The third returns whole definition objects instead and filters nothing out, so it
/// may include default labels that other screens hide.
/// </summary>
public interface ILabelServiceClient
{
    /// <summary>
    /// Gets the list of labels for the device.
    /// </summary>
    /// <param name="deviceId">The Id of the device.</param>
    /// <param name="cancelToken">Cloud library cancellation.</param>
    Task<IDictionary<string, string>> GetLabelsForDevice(string deviceId, CancellationToken cancelToken);

    /// <summary>
    /// Gets all label definitions.
    /// </summary>
    /// <param name="includeDefaultLabels">Default labels are internal used labels and should not be displayed to the user.</param>
    /// <param name="cancelToken">Cloud library cancellation.</param>
    Task<IDictionary<string, IEnumerable<string>>> GetLabelDefinitions(bool includeDefaultLabels, CancellationToken cancelToken);

    /// <summary>
    /// Gets a list of all label definitions without removing default labels or those already detected
    /// </summary>
    Task<List<LabelDefinition>> GetAllLabelDefinitions(CancellationToken cancelToken);
}
