/*
 * Talks to a drive server over HTTP to upload, replace, delete and duplicate files, and to read
 * quota and drive lists. Each public call sets State to Connecting and logs in through
 * ConnectAsync, which posts encrypted credentials and turns the returned JWT into an
 * OperationAuthData holding the token, roles, drive ID and HttpClient. An Internal method then
 * sets State to Executing, puts the JWT on that client and calls one appStore endpoint. Download
 * URLs built after an upload are parsed back by GetRelativePathAndDriveFromUrl for replace, delete
 * and duplicate. Failed responses are logged and thrown with the URL and status code.
 */
using static Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Handlers;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace ZalvaTro.DriveClient
{
    public class ZalvatroDriveClient : IZalvatroDriveClient
    {
        /// <summary>
        /// Guards only _state; the State setter raises StateChanged after releasing it.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Json.NET serializes these lowercase property names as the JSON keys, e.g.
        /// {"username":…,"password":&lt;hex hash&gt;,"instanceType":…}; ConnectAsync fills password
        /// with the hash, not the stored password.
        /// </summary>
        private class Credentials
        {
            public string username { get; set; }
            public string password { get; set; }
            public string instanceType { get; set; }
        }

        /// <summary>
        /// Raised on every State assignment, repeats of the same value included, synchronously on
        /// the thread that made the assignment.
        /// </summary>
        public event EventHandler<StateChangedEventArgs> StateChanged;

        /// <summary>
        /// Only stores the values; nothing is contacted until an operation runs, and the password
        /// is kept as given so it can be hashed afresh at each login.
        /// </summary>
        public ZalvatroDriveClient(string zalvatroDriveServerUrl, string userName, string password)
        {
            _zalvatroDriveServerUrl = zalvatroDriveServerUrl;            
            _userName = userName;
            _password = password;
        }

		/// <summary>
		/// Read and written under _lock. The setter calls OnStateChanged outside the lock.
		/// Operations move it to Connecting and then Executing, and nothing in this class resets it
		/// afterward.
		/// </summary>
		public ZalvatroDriveClientState State
		{
			get { lock (_lock) { return _state; } }
			private set { lock (_lock) { _state = value; } OnStateChanged(); }
		}

		/// <summary>
		/// Performs only the login step and hands the session back undisposed, so the caller owns
		/// it; a cancelled token yields null, and a failed login throws.
		/// </summary>
		public async Task<OperationAuthData> TestConnection(string instanceType, CancellationToken cancelToken)
        {
			State = ZalvatroDriveClientState.Connecting;
			return await ConnectAsync(instanceType, null, cancelToken);
		}

		public async Task<string> UploadFileAsync(UploadRequest request, IProgress<int> onProgressChanged, CancellationToken cancelToken)
        {
            State = ZalvatroDriveClientState.Connecting;            
            // Wraps a fresh HttpClientHandler so that request-body progress reaches
            // onProgressChanged as a percentage. The handler passes to the session's HttpClient,
            // which is created with disposeHandler true.
            var progressHandler = new ProgressMessageHandler();
			progressHandler.HttpSendProgress += (object sender, HttpProgressEventArgs ev) =>
			{
				if (onProgressChanged != null)
				{
					onProgressChanged.Report(ev.ProgressPercentage);
				}
			};
            progressHandler.InnerHandler = new HttpClientHandler();
            OperationAuthData opData = null;
            try
            {                
                // Uses the six-hour UploadTimeout, so a long body send is not cut off at
                // HttpClient's default timeout.
                opData = await ConnectAsync(request.InstanceType, progressHandler, cancelToken, timeout: UploadTimeout);
                string resultUrl = null;
                // A DownloadUrl that starts with the configured server URL, ignoring case, counts
                // as an existing file: it is replaced in place and the same URL is returned. Any
                // other value, a blank one included, uploads a new file and returns the URL built
                // from the server's reply.
                if (!string.IsNullOrWhiteSpace(request.DownloadUrl) && request.DownloadUrl.StartsWith(_zalvatroDriveServerUrl, StringComparison.OrdinalIgnoreCase))
                {
                    resultUrl = request.DownloadUrl;
                    await ReplaceFileInternalAsync(opData, request, cancelToken);
                }
                else
                {
                    resultUrl = await UploadFileInternalAsync(opData, request, cancelToken);
                }
                return resultUrl;                
            }
            finally
            {
                // Disposed in every outcome; unlike delete and duplicate, exceptions thrown here
                // are not wrapped in ZalvatroDriveClientException.
                if (opData != null)
                {
                    opData.Dispose();
                }
            }
        }

		public async Task DeleteFileAsync(DeleteOrDuplicateRequest request, CancellationToken cancelToken)
		{
			State = ZalvatroDriveClientState.Connecting;
            // A session on the request is reused and left for the caller to dispose; only a
            // session made here is disposed in finally.
            OperationAuthData opData = request.AuthData;
            bool disposeOpData = opData == null;            
			try
			{
                if (opData == null)
                {
                    opData = await ConnectAsync(request.InstanceType, null, cancelToken);
                }                
                // The drive comes from the URL's drive query value, not from the session's
                // DriveId, so the file's own drive is addressed.
                string relativePath = GetRelativePathAndDriveFromUrl(request.DownloadUrl, out string driveId);
                await DeleteFileInternalAsync(opData, relativePath, driveId, cancelToken);
			}
			catch (Exception ex)
			{				
				// Every failure, cancellation included, is rethrown wrapped together with the URL,
				// keeping the inner exception's message.
				throw new ZalvatroDriveClientException(ex, request.DownloadUrl);
			}
			finally
			{		   
                if (disposeOpData && opData != null)
                {
                    opData.Dispose();
                }
			}
		}

        /// <summary>
        /// Same flow as DeleteFileAsync: reuse or create the session, take the path and drive from
        /// the URL, and wrap any failure with the URL.
        /// </summary>
        public async Task DuplicateFileAsync(DeleteOrDuplicateRequest request, CancellationToken cancelToken)
        {
			State = ZalvatroDriveClientState.Connecting;
			OperationAuthData opData = request.AuthData;
			bool disposeOpData = opData == null;

			try
			{
				if (opData == null)
				{
					opData = await ConnectAsync(request.InstanceType, null, cancelToken);
				}
				string relativePath = GetRelativePathAndDriveFromUrl(request.DownloadUrl, out string driveId);
				await DuplicateFileInternalAsync(opData, relativePath, driveId, cancelToken);
			}
			catch (Exception ex)
			{
				throw new ZalvatroDriveClientException(ex, request.DownloadUrl);
			}
			finally
			{
				if (disposeOpData && opData != null)
				{
					opData.Dispose();
				}
			}
		}

		/// <summary>
		/// Logs in, reads the quota for the session's drive, then disposes the session; a cancelled
		/// token returns null.
		/// </summary>
		public async Task<QuotaReport> FetchQuotaReportAsync(string instanceType, CancellationToken cancelToken)
        {
			QuotaReport result = null;
			State = ZalvatroDriveClientState.Connecting;
			OperationAuthData opData = null;

			try
			{				
				opData = await ConnectAsync(instanceType, null, cancelToken);
				result = await FetchQuotaReportInternalAsync(opData, cancelToken);
			}
			finally
			{
				if (opData != null)
				{
					opData.Dispose();
				}
			}

            return result;
        }

		/// <summary>
		/// Returns the names of drives whose permission list holds the string mapped from
		/// permission; returns null when cancelled before the request.
		/// </summary>
		public async Task<IEnumerable<string>> FetchDrivesAsync(string instanceType, ZalvatroDriveClientPermission permission, CancellationToken cancelToken)
		{
			IEnumerable<string> result = null;
			State = ZalvatroDriveClientState.Connecting;
			OperationAuthData opData = null;

			try
			{
				opData = await ConnectAsync(instanceType, null, cancelToken);
				result = await FetchUserDrivesInternalAsync(opData, permission, cancelToken);
			}
			finally
			{
				if (opData != null)
				{
					opData.Dispose();
				}
			}

			return result;
		}

        private async Task<OperationAuthData> ConnectAsync(string instanceType, ProgressMessageHandler progressHandler, CancellationToken cancelToken)
        {
            // TimeSpan.Zero means the HttpClient keeps its default timeout.
            return await ConnectAsync(instanceType, progressHandler, cancelToken, TimeSpan.Zero);
        }

        private async Task<OperationAuthData> ConnectAsync(string instanceType, ProgressMessageHandler progressHandler, CancellationToken cancelToken, TimeSpan timeout)
        {
            // Cancellation returns null instead of throwing. Callers pass the null on or return
            // it, and each Internal method checks the same token first and returns before touching
            // the session.
            if (cancelToken.IsCancellationRequested)
            {
                return null;
            }
            OperationAuthData operationRequestData = null;
			// The login key is the current UTC tick count in whole milliseconds, as decimal text.
			// It salts the password hash, keys the encryption and is sent as the ekey header.
			string enProtectionKey = (DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond).ToString();            

			// The hash is taken over the UTF-8 bytes of key + password and sent as lowercase hex,
			// so it changes whenever the millisecond key does.
			byte[] passwordHashed = ContentManager.Util.HashUtil.MD5Hash(System.Text.Encoding.UTF8.GetBytes(enProtectionKey + _password));
            string passwordToUse = passwordHashed.ToHex();
            string jsonString = JsonConvert.SerializeObject(new Credentials { username = _userName, password = passwordToUse, instanceType = instanceType });
			// The credential JSON is encrypted with the key and sent as the login request's bearer
			// token, while the key travels beside it in the ekey header.
			string enEncryptedMessage = new ContentManager.Util.Protection().OpenSSLEncrypt(jsonString, enProtectionKey);
			// Adds a trailing slash only when missing, so both forms of the server URL give the
			// same login URL.
			string baseAddress = _zalvatroDriveServerUrl.EndsWith("/") ? _zalvatroDriveServerUrl : _zalvatroDriveServerUrl + "/";
            // With a progress handler, the client takes ownership of it; this client is kept in
            // the returned session and used for every later request.
            HttpClient httpClient = progressHandler != null ? new HttpClient(progressHandler, true) : new HttpClient();
            if (timeout != TimeSpan.Zero)
            {
                httpClient.Timeout = timeout;
            }                                    
            // The login body is an empty stream; everything the server reads is in the headers.
            HttpContent loginContent = new StreamContent(new MemoryStream());
            var loginUrl = baseAddress + "login";
            httpClient.DefaultRequestHeaders.Add("ekey", enProtectionKey);
			ContentManager.Util.Net.AddBearerTokenToDefault(enEncryptedMessage, httpClient);			
			HttpResponseMessage response = await httpClient.PostAsync(loginUrl, loginContent, cancelToken);
            var result = await response.Content.ReadAsStringAsync();
            // A success code with a blank body is treated like any error status.
            if (response.IsSuccessStatusCode && !string.IsNullOrWhiteSpace(result))
            {
                operationRequestData = ProcessJwt(httpClient, result);
            }
            else
            {                
                // ThrowExceptionForHttpError always throws, so operationRequestData is returned
                // only after ProcessJwt has set it.
                ThrowExceptionForHttpError("Error while connecting to", loginUrl, response, null);
            }
			return operationRequestData;
        }

        /// <summary>
        /// Reads the jwttoken field and decodes the JWT payload. It takes the first entry of the
        /// drives claim as the drive ID and the roles claim as the roles, and throws if no drive ID
        /// is found.
        /// </summary>
        private OperationAuthData ProcessJwt(HttpClient httpClient, string result)
        {
            OperationAuthData operationRequestData;
            JValue jwtTokenVal = (JValue)((JObject)JsonConvert.DeserializeObject(result))[JwtTokenKey];
            JObject jwtData = null;
            string driveId = null;
            string jwtToken = jwtTokenVal == null ? null : (string)jwtTokenVal.Value;
            if (jwtToken != null)
            {
                //Drop the first section (header)
                // The sections are base64url: '-' and '_' stand for '+' and '/'.
                string[] jwtSections = jwtToken.Replace('-', '+').Replace('_', '/').Split('.');                
                // Base64 needs a length that is a multiple of 4. For example, a 22-character
                // section gives 22 % 4 = 2, so two '=' are added to reach 24; a length already
                // divisible by 4 gets none.
                string paddedMainPayLoad = jwtSections[0].PadRight(jwtSections[0].Length + (jwtSections[0].Length % 4 == 0 ? 0 : 4 - jwtSections[0].Length % 4), '=');
                System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(paddedMainPayLoad));
                string paddedJsonPayload = jwtSections[1].PadRight(jwtSections[1].Length + (jwtSections[1].Length % 4 == 0 ? 0 : 4 - jwtSections[1].Length % 4), '=');
                // The second section is the payload, and its JSON claims feed the drive and role
                // lookups below.
                jwtData = (JObject)JsonConvert.DeserializeObject(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(paddedJsonPayload)));
                JValue drivesVal = (JValue)jwtData[DrivesKey];
                JObject driversObj = null;
                // The drives claim holds JSON text rather than a nested object, so it is parsed a
                // second time. When it is an object, the first property name is the drive ID, e.g.
                // {"D1":…,"D2":…} gives D1; an array or any other shape leaves driveId null.
                if (drivesVal?.Value is string)
                {
                    var drivesContainer = (JContainer)JsonConvert.DeserializeObject((string)drivesVal.Value);                    
                    if (drivesContainer is JObject)
                    {
                        driversObj = (JObject)drivesContainer;
                        if (driversObj.Count > 0)
                        {
                            driveId = ((JProperty)driversObj.First).Name;
                        }
                    }
                }                
            }
            // Reached alike with no token, no drives claim or an empty drives object, and each
            // ends in this exception; so past this point jwtData is non-null.
            if (string.IsNullOrWhiteSpace(driveId))
            {
                string noAccessMessage = "User does not have upload access.";
                Logger.Warn("Missing drive ID from ZALVATRO Drive server response. User probably does not have upload access.");
                throw new Exception(noAccessMessage);
            }
            string roles = null;            
            JValue rolesVal = (JValue)jwtData[RolesKey];
            // A missing or non-string roles claim becomes an empty string, which is still sent as
            // upload metadata because only null values are skipped.
            roles = rolesVal?.Value is string ? (string)rolesVal.Value : string.Empty;
            operationRequestData = new OperationAuthData(_zalvatroDriveServerUrl, jwtToken, roles, driveId, httpClient);
            return operationRequestData;
        }

        /// <summary>
        /// Overwrites the file named by DownloadUrl. The path after appStore/downloadobject/ is
        /// sent as the key field and the URL's drive as the encoded drive query value; nothing is
        /// returned on success.
        /// </summary>
        private async Task ReplaceFileInternalAsync(OperationAuthData opData, UploadRequest request, CancellationToken cancelToken)
        {
			if (cancelToken.IsCancellationRequested)
			{
				return;
			}
			State = ZalvatroDriveClientState.Executing;            
            string relativePath = GetRelativePathAndDriveFromUrl(request.DownloadUrl, out string driveId);

            var baseUrl = opData.ZalvatroDriveServerUrl;
            var replaceUrl = baseUrl + (baseUrl.EndsWith("/") ? string.Empty : "/") + "appStore/replaceobject?drive=" + WebUtility.UrlEncode(driveId);
            AddBearerToken(opData);
            var pair = await ExecuteUploadAsync(opData, request, cancelToken, replaceUrl, relativePath);
            var response = pair.Item1;
            var stringResponse = pair.Item2;
            if (!response.IsSuccessStatusCode)
            {
                ThrowExceptionForHttpError("Error while replacing file at", replaceUrl, response, stringResponse);
            }            
		}

        /// <summary>
        /// Hands the session's JWT to the same helper that login used for the encrypted
        /// credentials, so requests after login present the server-issued token. Each Internal
        /// method calls this before its request.
        /// </summary>
        private void AddBearerToken(OperationAuthData opData)
        {
			ContentManager.Util.Net.AddBearerTokenToDefault(opData.JwtToken, opData.Client);
        }

        private async Task<string> UploadFileInternalAsync(OperationAuthData opData, UploadRequest request, CancellationToken cancelToken)
        {            
            if (cancelToken.IsCancellationRequested)
            {
                return null;
            }
            string resultUrl = null;
            State = ZalvatroDriveClientState.Executing;

            var baseUrl = opData.ZalvatroDriveServerUrl;
            // New uploads go to the session's own drive, taken from the JWT; no key field is sent,
            // because relativeFilePath is null here.
            var uploadUrl = baseUrl + (baseUrl.EndsWith("/") ? string.Empty : "/") + "appStore/uploadobject?drive=" + WebUtility.UrlEncode(opData.DriveId);           
            AddBearerToken(opData);
            var pair = await ExecuteUploadAsync(opData, request, cancelToken, uploadUrl);
            var response = pair.Item1;
            var stringResponse = pair.Item2;
            if (response.IsSuccessStatusCode && !string.IsNullOrWhiteSpace(stringResponse))
            {
                // The response body is in two lines:
                // {"jwttoken":""}
                // {"drive":"ZalvaTroStoreDrive", "key":"Desert.jpg", "name":"Desert.jpg", "clientfilename":"Desert.jpg", "description":""}
                // we need the second line where the key value pair of "key" can be found and additionally take that value and make
                // that it's contained in a well-formed JSON
                JValue keyJsonVal = (JValue)((JObject)JsonConvert.DeserializeObject(stringResponse.Split('\n').Last()))[KeyKey];
                // For example, key Desert.jpg on drive D gives the server URL +
                // "appStore/downloadobject/Desert.jpg?drive=D". Only the drive is URL-encoded, and
                // this is the form that GetRelativePathAndDriveFromUrl parses back.
                resultUrl = baseUrl + (baseUrl.EndsWith("/") ? string.Empty : "/") + DownloadObjectOperationString + (string)keyJsonVal.Value + "?drive=" + WebUtility.UrlEncode(opData.DriveId);
            }
            else
            {                
                var statusCode = response.StatusCode;
                string message = null;
                string logMessage = null;
                // A quota message replaces the generic one and is logged on its own. Otherwise the
                // log adds the server body, while the thrown message holds only the URL and
                // status.
                if (!TryExtractQuotaExceededMessage(stringResponse, uploadUrl, out message))
                {
                    message = string.Format("Error while uploading file to {0}. Response code: {1}.", uploadUrl, response.StatusCode);
                    logMessage = !string.IsNullOrWhiteSpace(stringResponse) ? string.Format("{0} Server message: {1}", message, stringResponse) : message;
                }                
                Logger.Warn(logMessage ?? message);
                throw new Exception(message);
            }
            return resultUrl;
        }

        /// <summary>
        /// Posts the multipart form on the session's client and returns the response with its body
        /// read as text; status codes are checked by the callers, not here.
        /// </summary>
        private async Task<Tuple<HttpResponseMessage, string>> ExecuteUploadAsync(OperationAuthData opData, 
                                                                                   UploadRequest request, 
                                                                                   CancellationToken cancelToken,
                                                                                   string uploadUrl,
                                                                                   string relativeFilePath = null)
        {
            string stringResponse = null;
            HttpResponseMessage response;
            // Disposing the form after the body is read also disposes its parts, including the
            // StreamContent around request.InputStream, so the caller's stream is closed when this
            // returns.
            using (MultipartFormDataContent multiPartContent = GenerateUploadContent(opData, request, relativeFilePath))
            {
                var uploadStartTime = DateTime.Now;
                try
                {
                    Logger.DebugFormat("ZalvatroDriveClient.ExecuteUploadAsync: beginning PostAsync for {0}", request.FileName);
                    response = await opData.Client.PostAsync(uploadUrl, multiPartContent, cancelToken);
                    Logger.Debug("ZalvatroDriveClient.ExecuteUploadAsync: completed PostAsync");
                    stringResponse = await response.Content.ReadAsStringAsync();
                }
                catch (OperationCanceledException ex)
                {
                    // HttpClient's timeout surfaces as a cancellation whose token is not the
                    // caller's. Only when more than UploadTimeout has passed is it reported as a
                    // timeout; otherwise it is rethrown, so a cancel by the caller stays an
                    // OperationCanceledException.
                    if (ex.CancellationToken != cancelToken && DateTime.Now - uploadStartTime > UploadTimeout)
                    {
                        var message = string.Format("Timeout occurred while uploading file to {0}. Timeout is {1}.", uploadUrl, UploadTimeout);
                        Logger.Warn(message);
                        throw new Exception(message);
                    }
                    else
                    {
                        throw;
                    }                    
                }
            }
            return Tuple.Create<HttpResponseMessage, string>(response, stringResponse);
        }

        /// <summary>
        /// Returns true whenever the body contains "exceeded", even if the numbers fail to parse,
        /// so the caller then always uses message; false leaves message empty.
        /// </summary>
        private static bool TryExtractQuotaExceededMessage(string stringResponse, string uploadUrl, out string message)
        {
            bool result = false;
            message = string.Empty;
            if (!string.IsNullOrWhiteSpace(stringResponse) && stringResponse.Contains("exceeded"))
            {
                // Expected message is something like: Upload failed, storage size limit exceeded (available: 530432:521371).
                // Available bytes is the first number, current usage is the second.
                Regex quotaExceedCheck = new Regex(@".+\:\s*(\d+).*\:(\d+)");
                // Traced with the sample: the greedy .+ backs off to the first colon, so group 1
                // takes 530432. Then .* runs to the last colon and group 2 takes 521371, so the
                // message reads a usage of 521371 bytes of 530432.
                Match match = quotaExceedCheck.Match(stringResponse);
                if (match.Success && 
                    ulong.TryParse(match.Groups[1].Value, out ulong quotaTotal) && 
                    ulong.TryParse(match.Groups[2].Value, out ulong quotaCurrent))
                {
                    message = string.Format("Error while uploading file to {0}. Drive quota has been exceeded. Current usage: {1} bytes of {2}.",
                                                    uploadUrl, quotaCurrent, quotaTotal);
                }
                else
                {
                    Logger.WarnFormat("Received quota exceeeded message, but the response format was unexpected. Message: {0}", stringResponse);
                    message = string.Format("Error while uploading file to {0}. Drive quota has been exceeded.", uploadUrl);
                }
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Builds the form: non-null metadata fields as string parts with quoted names, then the
        /// file stream named file, sent under its bare file name (docs/Desert.jpg is sent as
        /// Desert.jpg).
        /// </summary>
        private static MultipartFormDataContent GenerateUploadContent(OperationAuthData opData, UploadRequest request, string relativeFilePath)
        {
            MultipartFormDataContent result = new MultipartFormDataContent();
            var clientFileName = Path.GetFileName(request.FileName);
            foreach (var metadataPair in CollectMetadata(opData, request, relativeFilePath, clientFileName))
            {
                // Null values are skipped, so a new upload omits key, while empty strings such as
                // missing roles are still sent.
                if (metadataPair.Value != null)
                {
                    result.Add(new StringContent(metadataPair.Value), Quotify(metadataPair.Key));
                }
            }
            // Now add the stream that contains the upload content itself.
            HttpContent uploadContent = new StreamContent(request.InputStream);
            // The content type comes from the file extension; when the helper returns nothing, the
            // part carries no Content-Type.
            var contentType = ContentManager.Util.MimeType.GetMimeType(Path.GetExtension(clientFileName));
            if (!string.IsNullOrEmpty(contentType))
            {
                uploadContent.Headers.ContentType = new MediaTypeHeaderValue(contentType);
            }
            // Name and filename are quoted by hand, matching the quoted names of the metadata
            // parts.
            var headerContent = new ContentDispositionHeaderValue("form-data");
            headerContent.Name = Quotify("file");
            headerContent.FileName = Quotify(clientFileName);
            uploadContent.Headers.ContentDisposition = headerContent;
            result.Add(uploadContent, "file", clientFileName);
            return result;
        }        

        /// <summary>
        /// Pairs each form field name with its value in a fixed order; values may be null and are
        /// filtered out by GenerateUploadContent.
        /// </summary>
        private static List<KeyValuePair<string, string>> CollectMetadata(OperationAuthData opData, 
                                                                          UploadRequest request, 
                                                                          string relativeFilePath,
                                                                          string fileName)
        {
            var result = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>(DriveKey, opData.DriveId),
                    new KeyValuePair<string, string>(RolesKey, opData.Roles),
                    new KeyValuePair<string, string>(ClientFileNameKey, fileName),
                    new KeyValuePair<string, string>(NameKey, request.Title),
                    new KeyValuePair<string, string>(DescriptionKey, request.Description),
                    new KeyValuePair<string, string>(KeyKey, relativeFilePath)
                };
            return result;
        }

        /// <summary>
        /// Issues a GET to appStore/deleteobject/ + path + ?drive=, using the path and drive parsed
        /// from the download URL; a success status completes the call whatever the body holds.
        /// </summary>
        private async Task DeleteFileInternalAsync(OperationAuthData opData, string filePath, string driveId, CancellationToken cancelToken)
        {
			if (cancelToken.IsCancellationRequested)
			{
				return;
			}
			State = ZalvatroDriveClientState.Executing;
            AddBearerToken(opData);
            string baseUrl = opData.ZalvatroDriveServerUrl;
            string deleteUrl = baseUrl + (baseUrl.EndsWith("/") ? string.Empty : "/") + "appStore/deleteobject/" + filePath + "?drive=" + driveId;						
            var response = await opData.Client.GetAsync(deleteUrl, cancelToken);
            var stringResponse = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {                
                ThrowExceptionForHttpError("Error while deleting file at", deleteUrl, response, stringResponse);
            }                
		}

        /// <summary>
        /// Same request shape as delete, against appStore/duplicateobject/; the new copy's location
        /// is not read from the response.
        /// </summary>
        private async Task DuplicateFileInternalAsync(OperationAuthData opData, string filePath, string driveId, CancellationToken cancelToken)
        {
			if (cancelToken.IsCancellationRequested)
			{
				return;
			}
			State = ZalvatroDriveClientState.Executing;
			AddBearerToken(opData);

			string baseUrl = opData.ZalvatroDriveServerUrl;
            string duplicateUrl = baseUrl + (baseUrl.EndsWith("/") ? string.Empty : "/") + "appStore/duplicateobject/" + filePath + "?drive=" + driveId;
            var response = await opData.Client.GetAsync(duplicateUrl, cancelToken);
			var stringResponse = await response.Content.ReadAsStringAsync();

			if (!response.IsSuccessStatusCode)
			{
                ThrowExceptionForHttpError("Error while duplicating file at", duplicateUrl, response, stringResponse);
			}
		}

		/// <summary>
		/// Reads the quota of the session's drive and maps the JSON body onto QuotaReport through
		/// Json.NET's property matching; an error status throws before any deserializing.
		/// </summary>
		private async Task<QuotaReport> FetchQuotaReportInternalAsync(OperationAuthData opData, CancellationToken cancelToken)
		{
			if (cancelToken.IsCancellationRequested)
			{
				return null;
			}
			State = ZalvatroDriveClientState.Executing;

			string baseUrl = opData.ZalvatroDriveServerUrl;
			string getQuotaUrl = baseUrl + (baseUrl.EndsWith("/") ? string.Empty : "/") + "appStore/getquota?drive=" + opData.DriveId;
			AddBearerToken(opData);
			QuotaReport result = null;
			var response = await opData.Client.GetAsync(getQuotaUrl, cancelToken);
			var stringResponse = await response.Content.ReadAsStringAsync();

			if (!response.IsSuccessStatusCode)
			{
                ThrowExceptionForHttpError("Error while fetching quota data at", getQuotaUrl, response, stringResponse);
			}
			else
			{
				result = JsonConvert.DeserializeObject<QuotaReport>(stringResponse);
			}
			return result;
		}

		private async Task<IEnumerable<string>> FetchUserDrivesInternalAsync(OperationAuthData opData,
																			 ZalvatroDriveClientPermission permission,
																			 CancellationToken cancelToken)
		{
			if (cancelToken.IsCancellationRequested)
			{
				return null;
			}
			State = ZalvatroDriveClientState.Executing;

			string baseUrl = opData.ZalvatroDriveServerUrl;
			string getDrivesUrl = baseUrl + (baseUrl.EndsWith("/") ? string.Empty : "/") + "appStore/getmydrives";
			AddBearerToken(opData);
			var response = await opData.Client.GetAsync(getDrivesUrl, cancelToken);
			var stringResponse = await response.Content.ReadAsStringAsync();
			// Starts empty, so a successful call with a null body returns an empty list rather
			// than null.
			List<string> results = new List<string>();
			if (!response.IsSuccessStatusCode)
			{
                ThrowExceptionForHttpError("Error while fetching user drive data at", getDrivesUrl, response, stringResponse);
			}
			else if (stringResponse != null)
			{
				// The body maps drive names to permission lists. For example,
				// {"A":["upload","quota"],"B":["quota"]} gives [A] for Upload and [A, B] for
				// Quota.
				var myDrives = JsonConvert.DeserializeObject<Dictionary<string, string[]>>(stringResponse);
				string permissionString = PermissionsMap[permission];
				results = myDrives.Where(x => x.Value.Contains(permissionString)).Select(y => y.Key).ToList();
			}
			return results;
		}

		/// <summary>
		/// Translates the permission enum into the string the server lists for each drive; only
		/// these two values can be looked up, and any other makes the indexer throw
		/// KeyNotFoundException.
		/// </summary>
		private static Dictionary<ZalvatroDriveClientPermission, string> PermissionsMap = new Dictionary<ZalvatroDriveClientPermission, string>
		{
			{ ZalvatroDriveClientPermission.Quota, "quota" },
			{ ZalvatroDriveClientPermission.Upload, "upload"}
		};

		/// <summary>
		/// Splits a download URL into file key and drive:
		/// …/appStore/downloadobject/Desert.jpg?drive=D returns Desert.jpg with driveId D. A null
		/// or unparsable path gives null for both.
		/// </summary>
		private static string GetRelativePathAndDriveFromUrl(string path, out string driveId)
        {
            string relativePath = null;
            driveId = null;
            if (path != null && Uri.TryCreate(path, UriKind.RelativeOrAbsolute, out Uri uri))
            {
                var queryString = uri.ParseQueryString();
                foreach (var key in queryString.AllKeys)
                {
                    // The drive parameter is matched ignoring case and the first match wins;
                    // without one, driveId stays null.
                    if (key.Equals(DriveKey, StringComparison.OrdinalIgnoreCase))
                    {
                        driveId = queryString[key];
                        break;
                    }
                }
                var localPath = uri.LocalPath;
                //Strip off trailing slash
                if (localPath.EndsWith("/"))
                {
                    localPath = localPath.Substring(0, localPath.Length - 1);
                }
                //We have to consider both appStore/downloadobject/ (relative) and /appStore/downloadobject/ (absolute) URLs                
                var downloadIndex = localPath.LastIndexOf(DownloadObjectOperationString, StringComparison.OrdinalIgnoreCase) + DownloadObjectOperationString.Length;
                // Takes everything after the last marker, so any slashes after it stay in the key.
                // With no marker, LastIndexOf gives -1 and the cut starts at 23, the marker length
                // minus one.
                relativePath = localPath.Substring(downloadIndex);
            }
            return relativePath;
        }

        /// <summary>
        /// Always throws: the thrown message holds the prefix, the URL and the status code, while
        /// the logged one adds the server body when there is one.
        /// </summary>
        private static void ThrowExceptionForHttpError(string messagePrefix, string operationUrl, HttpResponseMessage response, string opResult)
        {
            var statusCode = response.StatusCode;
            var message = string.Format("{0} {1}. Response code: {2}.", messagePrefix, operationUrl, response.StatusCode);
            var logMessage = !string.IsNullOrWhiteSpace(opResult) ? string.Format("{0} Server message: {1}", message, opResult) : message;
            Logger.Warn(logMessage);
            throw new Exception(message);
        }        

        /// <summary>
        /// Wraps the text in double quotes, e.g. file becomes "file".
        /// </summary>
        private static string Quotify(string s)
        {
            return "\"" + s + "\"";
        }

        /// <summary>
        /// Copies the delegate before the null check, so a handler removed on another thread in
        /// between cannot cause a call on null; the arguments read State again through its lock.
        /// </summary>
        private void OnStateChanged()
        {
            var evt = StateChanged;
            if (evt != null)
            {
                var args = new StateChangedEventArgs(State);
                evt(this, args);
            }
        }                        

        /// <summary>
        /// Set once by the constructor. The URL is the login base, is passed into each session, and
        /// is the prefix UploadFileAsync uses to tell a replace from a new upload.
        /// </summary>
        private string _zalvatroDriveServerUrl;
        private string _userName;
        private string _password;

        private ZalvatroDriveClientState _state;

        /// <summary>
        /// Used both as the HttpClient timeout for uploads and as the threshold ExecuteUploadAsync
        /// uses to classify a cancellation as a timeout.
        /// </summary>
        private readonly TimeSpan UploadTimeout = TimeSpan.FromHours(6);

        /// <summary>
        /// Used both to build download URLs and to find the key when parsing them, so the two uses
        /// must agree; its length is 24.
        /// </summary>
        private const string DownloadObjectOperationString = "appStore/downloadobject/";

        /// <summary>
        /// Name of the token field in the login response.
        /// </summary>
        private const string JwtTokenKey = "jwttoken";

        private const string DescriptionKey = "description";

        /// <summary>
        /// The form field for the relative path on replace, and the field read from the last line
        /// of the upload response.
        /// </summary>
        private const string KeyKey = "key";

        private const string NameKey = "name";

        private const string ClientFileNameKey = "clientfilename";

        /// <summary>
        /// A JWT claim read at login and also a form field sent with uploads.
        /// </summary>
        private const string RolesKey = "roles";

        /// <summary>
        /// Names both the upload form field and the query parameter read back from download URLs.
        /// </summary>
        private const string DriveKey = "drive";

        /// <summary>
        /// The JWT claim whose JSON text lists the user's drives.
        /// </summary>
        private const string DrivesKey = "drives";
    }
}
