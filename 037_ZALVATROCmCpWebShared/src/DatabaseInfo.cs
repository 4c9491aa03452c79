namespace ZALVATRO.CmCpWebShared;

/// <summary>
/// Information about a database and its current connection
/// </summary>
public class DatabaseInfo
{
    /// <summary>
    /// ServiceVersion starts at a default until the remote service reports its own.
    /// </summary>
    public DatabaseInfo()
    {
        ServiceVersion = "4.1.0.0";
    }

    /// <summary>
    /// Are conflict resolutions supported
    /// </summary>
    public bool ConflictResolutionsSupported { get; set; }

    /// <summary>
    /// Get/Set current repository schema
    /// </summary>
    public Schema ConnectionSchema { get; set; }

    /// <summary>
    /// Current repository version
    /// </summary>
    public string DatabaseVersion { get; set; }

    /// <summary>
    /// Is the work schema empty
    /// </summary>
    public bool EmptyRepository { get; set; }

    /// <summary>
    /// Are multiple companies stored in the schema
    /// </summary>
    public bool MultipleCompaniesStored { get; set; }

    /// <summary>
    /// Version of the service on the other side.
    /// </summary>
    public string ServiceVersion { get; set; }

    /// <summary>
    /// True if the schema is a different from what is expected
    /// </summary>
    public bool UnsupportedSchema { get; set; }

    /// <summary>
    /// True if the connection does not support the service interface
    /// </summary>
    public bool UnsupportedService { get; set; }
}
