/*
 * Immutable bundle of connection details returned by a connection test: server URL, token, roles,
 * a sandbox identifier exposed as DriveId, and the HttpClient for requests. Disposing it disposes
 * that HttpClient, so the object owns the client it was given.
 */
using System.Net.Http;

namespace ZalvaTro.DriveClient
{
    public class OperationAuthData : System.IDisposable
    {
        private readonly string _serverUrl;
        private readonly string _jwtToken;
        private readonly string _roles;
        private readonly string _sandboxId;
        private readonly HttpClient _httpClient;

        public OperationAuthData(string serverUrl, string jwtToken, string roles, string sandboxId, HttpClient httpClient)
        {
            _serverUrl = serverUrl;
            _jwtToken = jwtToken;
            _sandboxId = sandboxId;
            _roles = roles;
            _httpClient = httpClient;
        }

        public string ZalvatroDriveServerUrl
        {
            get { return _serverUrl; }
        }

        public string JwtToken
        {
            get { return _jwtToken; }
        }

        public string Roles
        {
            get { return _roles; }
        }

        public string DriveId
        {
            get { return _sandboxId; }
        }

        public HttpClient Client
        {
            get { return _httpClient; }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the HttpClient only when called from Dispose(); a null client, which the stub
        /// passes, is skipped without error.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_httpClient != null)
                    _httpClient.Dispose();
            }
        }
    }
}
