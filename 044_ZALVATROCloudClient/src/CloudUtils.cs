using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Text.Json;
using ContentManager.Util;

namespace ZALVATRO.CloudClient
{
    /// <summary>
    /// Helpers for turning service responses into JSON or typed exceptions.
    /// </summary>
    public static class CloudUtils
    {
        /// <summary>
        /// If the HttpResponseMessage is successful, return the JSON as a JsonElement object. Otherwise, throw a BasicHttpResponseException or,
        ///  if the content of the message is JSON, a CloudException embedding the JSON error.
        /// </summary>
        /// <param name="response"></param>
        /// <returns>A JsonElement object of the result of the call.</returns>
        /// <exception cref="ContentManager.Util.BasicHttpResponseException"></exception>
        /// <exception cref="CloudException"></exception>
        public static async Task<JsonElement> HandleJsonElementResponseAsync(
            HttpResponseMessage response
        )
        {
            // The body is read before the status check, so error bodies are available for the
            // exception text.
            var responseData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                //Attempt to parse response data as error JSON
                try
                {
                    var jerror = JsonSerializer.Deserialize<JsonElement>(responseData);
                    // CloudException is not a JsonException, so it escapes the catch below; only
                    // unparsable bodies fall through to BasicHttpResponseException.
                    throw new CloudException(jerror, response.RequestMessage!.RequestUri!, response.StatusCode);
                }
                catch (JsonException)
                {
                    //Do not report JSON parsing failures
                }

                var message = $"Unsuccessful status returned ({response.StatusCode}): " +
                    $"reason phrase={response.ReasonPhrase}: {responseData}";
                // Reached only when the error body is not JSON; the raw body text goes into the
                // message.
                throw new BasicHttpResponseException(response.StatusCode, false, message);
            }

            // A successful response with an empty or non-JSON body throws JsonException here.
            return JsonSerializer.Deserialize<JsonElement>(responseData);
        }
    }
}
