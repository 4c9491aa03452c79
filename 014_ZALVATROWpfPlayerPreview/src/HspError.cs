/*
 * Carries an error report from the HSP player as a container request, holding only the text read
 * from the request's "message" key.
 */
using System;
using System.Text.Json;
using ContentManager.Util;

namespace ZALVATRO.WpfPlayerPreview
{
    public class HspError : 
        HspContainerRequest
    {
        private HspError(string message)
        {
            Message = message;
        }

        public string Message { get; }

        /// <summary>
        /// Throws ArgumentException when the JSON has no "message" key; the container service
        /// catches it and replies with Success false and that text.
        /// </summary>
        internal static HspError Create(JsonElement element)
        {
            if (element.TryGetString("message", out string message))
            {
                return new HspError(message);
            }

            throw new ArgumentException($"{nameof(HspError)}: JSON did not contain message key.");
        }

        public override string ToString()
        {
            return $"Error occurred: {Message}";
        }
    }
}
