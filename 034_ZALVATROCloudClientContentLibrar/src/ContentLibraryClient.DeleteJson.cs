using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    public partial class ContentLibraryClient
    {
        /// <summary>
        /// A DELETE that carries a JSON body (the bulk delete), sent like the base class's other
        /// requests: same headers and timeout, and an unsuccessful status throws
        /// BasicHttpResponseException.
        /// </summary>
        private async Task<HttpResponseMessage> DeleteObjectJsonAsync<TParam>(string endpoint, string? queryString, TParam data, CancellationToken cancelToken)
        {
            var uri = GenerateRestUri(endpoint, queryString);
            using var request = new HttpRequestMessage(HttpMethod.Delete, uri)
            {
                Content = new StringContent(JsonSerializer.Serialize(data), Encoding.UTF8, "application/json")
            };
            SetRequestHeaders(request);

            using var client = ClientFactory.GetHttpClient(uri.AbsoluteUri, null, Timeout);
            var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead, cancelToken).ConfigureAwait(false);
            try
            {
                CheckHttpResponse(response);
            }
            catch
            {
                response.Dispose();
                throw;
            }
            return response;
        }
    }
}
