/*
 * Wraps a failed activation reply. Parse takes the JSON body's "message" text and pairs it with
 * the HTTP status code that the caller received.
 */
using System.Net;
using System.Text.Json;

namespace ZALVATRO.DeviceManagement;

/// <summary>
/// Indicates a failed attempt to activate.
/// </summary>
internal class ActivationFailure : ActivationResponse
{
    public string Message { get; }

    /// <summary>
    /// Returns <see cref="HttpStatusCode" />.
    /// </summary>
    public HttpStatusCode StatusCode { get; }

    private ActivationFailure(string message, HttpStatusCode statusCode)
    {
        Message = message;
        StatusCode = statusCode;
    }

    internal static ActivationFailure Parse(JsonElement jobj, HttpStatusCode statusCode)
    {
        // GetProperty throws when "message" is missing from the body.
        string? message = jobj.GetProperty("message").GetString();

        return new ActivationFailure(message!, statusCode);
    }
}
