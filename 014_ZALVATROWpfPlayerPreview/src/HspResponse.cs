/*
 * Holds the Success flag and Message text of an HSP reply.
 */
namespace ZALVATRO.WpfPlayerPreview
{
    public class HspResponse
    {
        /// <summary>
        /// The parameterless constructor with settable properties lets JsonSerializer build this
        /// type from a reply.
        /// </summary>
        public HspResponse()
        { }

        public HspResponse(bool success, string message)
        {
            Success = success;
            Message = message;
        }

        public bool Success { get; set; }
        public string Message { get; set; }

        public override string ToString()
        {
            // A failed reply prints as, for example, "Fail: timeout".
            return $"{(Success ? "Success" : "Fail")}: {Message}";
        }
    }
}
