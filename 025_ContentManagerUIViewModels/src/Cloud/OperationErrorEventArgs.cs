using ZALVATRO.CloudClient.Devices;
using System;
using System.Net;

namespace ContentManager.UI.ViewModels.Cloud;

/// <summary>
/// Describes a failed REST call; when no category is given, one is derived from the method and HTTP
/// status.
/// </summary>
public class OperationErrorEventArgs : EventArgs
{
    /// <summary>
    /// Create a new <see cref="OperationErrorEventArgs"/> instance.
    /// </summary>
    /// <param name="restMethod"></param>
    /// <param name="entityName"></param>
    /// <param name="errorCategory"></param>
    public OperationErrorEventArgs(RestMethod restMethod, string entityName, OperationError errorCategory) : this(null, restMethod, entityName, errorCategory)
    { }

    /// <summary>
    /// Create a new <see cref="OperationErrorEventArgs"/> instance.
    /// </summary>
    /// <param name="ex"></param>
    /// <param name="restMethod"></param>
    /// <param name="entityName"></param>
    public OperationErrorEventArgs(Exception ex, RestMethod restMethod, string entityName, OperationError errorCategory = OperationError.Unknown)
    {
        Error = ex;
        Method = restMethod;
        EntityName = entityName;
        // Unknown means "derive it", so an explicit Unknown still goes through the
        // method-and-status mapping.
        ErrorCategory = errorCategory == OperationError.Unknown
            ? OperationErrorFromMethodAndException(ex, restMethod)
            : errorCategory;
    }

    /// <summary>
    /// Get the HTTP error, if any.
    /// </summary>
    public Exception Error { get; }

    /// <summary>
    /// Get the REST method.
    /// </summary>
    public RestMethod Method { get; }

    /// <summary>
    /// Get the name of the entity.
    /// </summary>
    public string EntityName { get; }

    public OperationError ErrorCategory { get; }

    /// <summary>
    /// Only some method and status pairs have a category, e.g. POST with 409 gives PostConflict.
    /// GET, other statuses or a non-HTTP exception stay Unknown.
    /// </summary>
    private OperationError OperationErrorFromMethodAndException(Exception ex, RestMethod restMethod)
    {
        OperationError errorCategory = OperationError.Unknown;
        var httpStatusCode = (ex as Util.BasicHttpResponseException)?.StatusCode;
        if (restMethod == RestMethod.Post && httpStatusCode == HttpStatusCode.Conflict)
        {
            errorCategory = OperationError.PostConflict;
        }
        else if (restMethod == RestMethod.Post && httpStatusCode == HttpStatusCode.BadRequest)
        {
            errorCategory = OperationError.PostBadRequest;
        }
        else if (restMethod == RestMethod.Put && httpStatusCode == HttpStatusCode.NotFound)
        {
            errorCategory = OperationError.PutNotFound;
        }
        else if (restMethod == RestMethod.Put && httpStatusCode == HttpStatusCode.BadRequest)
        {
            errorCategory = OperationError.PutBadRequest;
        }
        else if (restMethod == RestMethod.Delete && httpStatusCode == HttpStatusCode.NotFound)
        {
            errorCategory = OperationError.DeleteNotFound;
        }
        return errorCategory;
    }
}
