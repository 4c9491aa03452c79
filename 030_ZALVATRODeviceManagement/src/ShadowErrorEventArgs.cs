/*
 * Event data for a shadow error reply. It adds the type of request it answers and the error code
 * and message from the body. GetProperty throws when "code" or "message" is absent, and GetInt32
 * throws when code is not a number.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

#nullable enable

namespace ZALVATRO.DeviceManagement
{
    internal class ShadowErrorEventArgs : ShadowEventArgs
    {
        public ShadowRequestType RequestType { get; }

        public int Code { get; }
        public string? Message { get; }

        public ShadowErrorEventArgs(string body, ShadowRequestType requestType) : base(body)
        {
            RequestType = requestType;
            var codeEl = JBody;
            codeEl = codeEl.GetProperty("code");
            Code = codeEl.GetInt32();
            var messageEl = JBody;
            messageEl = messageEl.GetProperty("message");
            Message = messageEl.GetString();
        }
    }
}
