/*
 * Reply to an outgoing HSP request. The parameterless constructor and public setters let
 * System.Text.Json fill Success and Message from the reply JSON.
 */
namespace ZALVATRO.WpfPlayerPreview.Hsp;

public class HspResponse
{
    public HspResponse()
    {
        
    }

    public HspResponse(bool success, string message)
    {
        Success = success;
        Message = message;
    }

    public bool Success { get; set; }
    public string Message { get; set; }

    public override string ToString()
    {
        return $"{(Success ? "Success" : "Fail")}: {Message}";
    }
}
