namespace ZALVATRO.DeviceManagement;

/// <summary>
/// Whether a cloud licence holds an activated device configuration.
/// </summary>
internal enum CloudLicenseState
{
    Expired,
    Activated
}

/// <summary>
/// A <see cref="CloudLicenseManager"/>'s view of its licence and connection.
/// </summary>
internal enum CloudLicenseManagerState
{
    Expired,
    ValidButNotConnected,
    ValidAndConnected
}

/// <summary>
/// How a <see cref="CloudClientConnector"/> run ended.
/// </summary>
internal enum CloudClientConnectionResult
{
    Success,
    Canceled,
    Deactivated,
    Timeout
}

/// <summary>
/// The device's status as the cloud reports it.
/// </summary>
internal enum DeviceStatus
{
    Pending,
    Activated,
    Deleted
}

internal enum ShadowRequestType
{
    Get,
    Update
}
