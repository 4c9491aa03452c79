namespace ZALVATRO.DeviceManagement;

/// <summary>
/// Indicates a response (successful or otherwise) for an activation attempt.
/// </summary>
internal abstract class ActivationResponse
{
    /// <summary>
    /// Set after parsing, so parsers never see it; it records the attributes that were sent.
    /// </summary>
    public PlayerAttributes? RequestAttributes { get; set; }
}
