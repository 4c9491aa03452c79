/*
 * Carries an error message that HSP reports over the host pipe. HspContainerService builds it with
 * Create and raises it to subscribers, and ToString prefixes the message with "Error occurred:".
 */
using System;
using System.Text.Json;
using ContentManager.Util;

namespace ZALVATRO.WpfPlayerPreview.Hsp;

public class HspError : HspContainerRequest
{
    private HspError(string message)
    {
        Message = message;
    }

    public string Message { get; }
    
    internal static HspError Create(JsonElement element)
    {
        if (element.TryGetString("message", out string message))
        {
            return new HspError(message);
        }

        // Thrown when no "message" string is found; the service catches it and answers HSP with a
        // failed reply.
        throw new ArgumentException(
            $"{nameof(HspError)}: JSON did not contain message key.");
    }
    
    public override string ToString()
    {
        return $"Error occurred: {Message}";
    }
}
