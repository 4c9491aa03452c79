using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Xml;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Markup;
using ZALVATRO.UtilWebApiClient;

namespace ZalvaTro.Download;

/// <summary>
/// Implements IDisposable with a finalizer, so an instance that is never disposed still closes its
/// streams and deletes an unretained temp file when collected; the async entry points refuse to
/// start while IsBusy is set.
/// </summary>
public class DynamicUrlDownloader : IDisposable
{
    /// <summary>
    /// A zero TTL is the sentinel meaning cached UDP documents never go stale; it is also UdpTtl's
    /// default.
    /// </summary>
    private static readonly TimeSpan NeverStale = TimeSpan.Zero;

    /// <summary>
    /// Required service; supplies the download context (HTTP client factory, database connection
    /// factory, layer factory, access token, extra headers) and the data adapter manager used for
    /// UDP.
    /// </summary>
    private readonly IDownloadService _downloadService;
    /// <summary>
    /// The location to fetch; every retrieval path dereferences it without a null check, so a null
    /// URL fails when an execution starts, not in the constructor.
    /// </summary>
    private readonly DynamicUrl? _dynamicUrl;
    /// <summary>
    /// Copy target created by OnGotStreamCore; this instance owns it and Dispose closes it and
    /// deletes its temp file, even after it has been handed out inside a result.
    /// </summary>
    private Stream? _downloadStream;
    /// <summary>
    /// Path of the temp file behind _downloadStream, or null when a memory stream was used instead;
    /// deleted on dispose unless RetainTempFile was called.
    /// </summary>
    private string? _downloadTempPath;
    /// <summary>
    /// Set by RetainTempFile so that DisposeDownloadStream closes the stream but leaves the temp
    /// file on disk.
    /// </summary>
    private bool _isTempFileRetained;
    /// <summary>
    /// A result stream other than _downloadStream, such as a raw HTTP response stream or a
    /// FileStream on a local file, recorded by ConditionallySetResultStream so that Dispose closes
    /// it as well.
    /// </summary>
    private Stream? _resultStream;
    private SqlDbDownloader? _sqlDownloader;
    /// <summary>
    /// Token of the current execution; read under the lock by IsDisposedOrCanceled and passed to
    /// every awaited send, read and write.
    /// </summary>
    private CancellationToken _cancelToken;
    /// <summary>
    /// Optional progress sink assigned by ExecuteAsync; PostProgress reports to it before raising
    /// the Progress event.
    /// </summary>
    private IProgress<DynamicUrlDownloaderProgressEventArgs>? _progressAction;
    /// <summary>
    /// Content type of the form-encoded body that PrepareUploadData builds when the URL has no
    /// explicit upload data.
    /// </summary>
    private const string ApplicationXWwwFormUrlencoded = "application/x-www-form-urlencoded";

    /// <summary>
    /// when the cache doc should be judged as stale by checking UDP.  
    /// </summary>
    public TimeSpan UdpTtl { get; set; } = NeverStale;

    /// <summary>
    /// A non-empty WebUserAgent application setting overrides the default agent string; the
    /// property is evaluated each time a request is built.
    /// </summary>
    private static string WebUserAgent
    {
        get
        {
            var webUserAgent = ApplicationSettings.RetrieveSetting("WebUserAgent");

            if (!string.IsNullOrEmpty(webUserAgent))
            {
                return webUserAgent;
            }

            return ContentManager.Util.Paths.WebUserAgent;
        }
    }

    /// <summary>
    /// Only downloadService is mandatory and a null one throws ArgumentNullException; the HTTP
    /// client factory is captured once here from the service's download context.
    /// </summary>
    public DynamicUrlDownloader(DynamicUrl? url, IPlayerContext? context, IDownloadService? downloadService)
    {
        _dynamicUrl = url;
        Context = context;
        if (downloadService == null) throw new ArgumentNullException(nameof(downloadService));
        _downloadService = downloadService;
        ClientFactory = _downloadService.DownloadContext.HttpClientFactory;
    }

    /// <summary>
    /// The finalizer runs the same cleanup as Dispose, so streams are closed and an unretained temp
    /// file is deleted even when the owner never disposes.
    /// </summary>
    ~DynamicUrlDownloader()
    {
        Dispose(false);
    }

    public IPlayerContext? Context { get; }
    private IDownloadContext? DownloadContext => _downloadService?.DownloadContext;
    /// <summary>
    /// True while UdpTtl keeps its zero default; RetrieveUdpData then returns any cached document
    /// regardless of its age.
    /// </summary>
    private bool IsNeverStale => UdpTtl == NeverStale;

    /// <summary>
    /// Keeps the temp file after disposal, so a caller holding the temp path from the result can
    /// still open it once this downloader is gone; the stream itself is still closed.
    /// </summary>
    internal void RetainTempFile()
    {
        _isTempFileRetained = true;
    }

    /// <summary>
    /// Supplies HttpClient instances chosen by path, credential and timeout; assigned once in the
    /// constructor.
    /// </summary>
    private IHttpClientFactory ClientFactory { get; set; }

    /// <summary>
    /// When set, it is sent as If-Modified-Since on HTTP and compared with the file time for local
    /// files, and it lets a 304 response count as a not-modified result rather than an error.
    /// </summary>
    public DateTime? IfModifiedSince { get; set; }
    /// <summary>
    /// Sent without validation as If-None-Match on HTTP; a non-blank value also lets a 304 response
    /// count as not modified, but local files ignore it when deciding freshness.
    /// </summary>
    public string? IfNoneMatch { get; set; }

    /// <summary>
    /// Builds the live data container bound to Context from which markup evaluation and SQL
    /// retrieval read variables; a fresh one is made for each use.
    /// </summary>
    private LiveDataContainer CreateEventDataContainer()
    {
        LiveDataContainer r = new LiveDataContainer();
        r.Context = Context;
        return r;
    }

    public DynamicUrl? DynamicUrl
    {
        get { return _dynamicUrl; }
    }

    /// <summary>
    /// Set by the async entry points and cleared when ExecuteAsyncCore finishes or a completion or
    /// fatal event is posted; the synchronous Execute neither checks nor sets it.
    /// </summary>
    public bool IsBusy { get; private set; }
    /// <summary>
    /// Opaque caller value copied into each progress event argument.
    /// </summary>
    public object? UserState { get; set; }

    /// <summary>
    /// Raised once the source is reachable: after an HTTP response reports success, after a local
    /// file opens in the async path, or when the remote downloader reports its connection.
    /// </summary>
    public event EventHandler? Connected;

    protected virtual void OnConnected(EventArgs e)
    {
        Connected?.Invoke(this, e);
    }

    /// <summary>
    /// Raised after each chunk is read into the download stream and for SFTP/FTP progress; a
    /// handler may throw OperationCanceledException to abort the copy.
    /// </summary>
    public event EventHandler<DynamicUrlDownloaderProgressEventArgs>? Progress;

    protected virtual void OnProgress(DynamicUrlDownloaderProgressEventArgs e)
    {
        Progress?.Invoke(this, e);
    }

    /// <summary>
    /// Raised only by PerformAsyncExecution, and not at all once the downloader is disposed or its
    /// token is canceled.
    /// </summary>
    public event EventHandler<FieldEventArgs<DynamicUrlDownloadResult>>? Completed;

    protected virtual void OnCompleted(FieldEventArgs<DynamicUrlDownloadResult> e)
    {
        Completed?.Invoke(this, e);
    }

    public event EventHandler? Canceled;

    protected virtual void OnCanceled(EventArgs e)
    {
        Canceled?.Invoke(this, e);
    }

    /// <summary>
    /// Raised by PerformAsyncExecution in place of throwing; exceptions that are not
    /// DynamicUrlDownloadException arrive wrapped in one.
    /// </summary>
    public event EventHandler<FieldEventArgs<DynamicUrlDownloadException>>? FatalError;

    protected virtual void OnFatalError(FieldEventArgs<DynamicUrlDownloadException> e)
    {
        FatalError?.Invoke(this, e);
    }

    /// <summary>
    /// Guards IsBusy, IsDisposed and the stream and path fields that Dispose swaps out; Monitor
    /// locks are re-entrant, which PerformAsyncExecution depends on when it calls SetBusy while
    /// already holding this lock.
    /// </summary>
    private readonly object _lock = new object();

    /// <summary>
    /// Setting an already busy flag does nothing, so callers must test IsBusy themselves to reject
    /// a second execution.
    /// </summary>
    private void SetBusy()
    {
        lock (_lock)
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
        }
    }

    /// <summary>
    /// Clearing an already clear flag does nothing, so both the post-event helpers and
    /// ExecuteAsyncCore's finally block may call it for the same run.
    /// </summary>
    private void UnsetBusy()
    {
        lock (_lock)
        {
            if (!IsBusy)
            {
                return;
            }

            IsBusy = false;
        }
    }

    /*
     * This function is intentionally serialized and does have side effects.
     */
    [Obsolete("Use the asynchronous Execute method (e.g., ExecuteAsync() or PerformAsyncExecution()) whenever possible.")]
    public DynamicUrlDownloadResult Execute()
    {
        // Dispatch order matters: SQL is tested first, then file URLs, then SFTP/FTP, and only the
        // remaining URLs are treated as WebDAV, content, resource or HTTP. Unlike ExecuteAsyncCore
        // there is no UDP branch and HTTP bodies are not copied to a temp file, so the result
        // stream is the live response or file stream.
        DynamicUrlDownloadResult result;

        try
        {
            if (_dynamicUrl.Method == DynamicUrl.RequestMethod.Sql)
            {
                result = RetrieveSql();
            }
            else if (DynamicUrlUtil.IsFile(_dynamicUrl, Context))
            {
                // Local files are opened directly by the unchecked method, with no copy and no
                // Connected event.
                result = OpenFileOrDirectoryUnchecked();
            }
            else if (DynamicUrlUtil.IsSftp(_dynamicUrl, Context) || DynamicUrlUtil.IsFtp(_dynamicUrl, Context))
            {
                // Blocks on the async remote download with no progress sink, so progress reaches
                // neither _progressAction nor the Progress event.
                result = RetrieveSftpFtpAsync(null).GetAwaiter().GetResult();
            }
            else
            {
                if (_dynamicUrl.Method == DynamicUrl.RequestMethod.WebDAV)
                {
                    // WebDAV is rejected only here, after the file and remote checks, so a WebDAV
                    // URL that resolves as a file or as SFTP/FTP is still served by those
                    // branches.
                    throw new NotSupportedException("Exchange is no longer supported");
                }
                if (_dynamicUrl.IsContent)
                {
                    result = RetrieveContentData();
                }
                else if (_dynamicUrl.IsResource)
                {
                    result = RetrieveResourceData();
                }
                else
                {
                    result = ExecuteHttp();
                }
            }
            // Records the result stream so this downloader closes it on Dispose; callers must
            // finish reading before disposing.
            ConditionallySetResultStream(result);
        }
        catch (Exception e)
        {
            // Failures are logged with the URL and rethrown unchanged, not wrapped as in the async
            // path.
            Logging.Logger.Error("Error downloading from the following location: \"" + _dynamicUrl + "\".", e);
            throw;
        }

        return result;
    }

    private DynamicUrlDownloadResult ExecuteHttp()
    {
        HttpMethod method;
        // Only GET and POST are sent over HTTP; any other method reaching here raises
        // InvalidOperationException.
        if (_dynamicUrl.Method == DynamicUrl.RequestMethod.Post)
        {
            method = HttpMethod.Post;
        }
        else if (_dynamicUrl.Method == DynamicUrl.RequestMethod.Get)
        {
            method = HttpMethod.Get;
        }
        else
        {
            throw new InvalidOperationException($"Did not understand request method \"{_dynamicUrl.Method.ToString()}\".");
        }

        // Sets headers and credentials on the request and hands back the HttpClient chosen by the
        // factory through the out parameter.
        HttpRequestMessage httpRequest = CreateHttpRequest(DynamicUrlUtil.ToUri(_dynamicUrl, Context), _dynamicUrl,
                                                         method,
                                                         out var httpClient);

        try
        {
            if (method == HttpMethod.Post)
            {
                // POST bodies come from PrepareUploadData: either evaluated upload markup or the
                // URL's query collection, form-encoded.
                var content = PrepareUploadData();
                httpRequest.Content = content;
            }

            // Synchronous send with the default completion option, so the whole body is buffered
            // before Send returns.
            HttpResponseMessage? response = httpClient.Send(httpRequest);

            return HandleHttpResponse(response);
        }
        finally
        {
            // The request and its content are disposed whether sending succeeds or throws.
            httpRequest?.Dispose();
        }
    }

    /// <summary>
    /// Maps a response to a result: a 2xx status yields the body stream with header data, 304
    /// yields a not-modified result only when a conditional header was sent, and any other status
    /// is logged and thrown as DynamicUrlDownloadException carrying the status code, last-modified
    /// date and MIME type.
    /// </summary>
    private DynamicUrlDownloadResult HandleHttpResponse(HttpResponseMessage response)
    {
        // Header data is captured before the status test so that the error path can include it.
        var headersData = HttpResponseHeadersData.Create(response);
        if (response.IsSuccessStatusCode)
        {
            Stream? responseStream = response.Content.ReadAsStream();
            // A dispose or cancel that arrived during the request discards the body and returns
            // null.
            if (IsDisposedOrCanceled)
            {
                responseStream?.Dispose();
                response.Content.Dispose();
                return null;
            }

            // The live response stream becomes the result stream; nothing is copied to a temp file
            // on this path.
            return new DynamicUrlDownloadResult(this, responseStream, null, headersData);
        }

        // A 304 received when neither If-Modified-Since nor If-None-Match was sent falls through
        // to the error below.
        if (response?.StatusCode == HttpStatusCode.NotModified && (IfModifiedSince.HasValue || !string.IsNullOrWhiteSpace(IfNoneMatch)))
        {
            return new DynamicUrlDownloadResult(this, null, null, headersData, true);
        }

        Exception error = new DynamicUrlDownloadException(this,
                                                           "Error downloading from the following location: \"" +
                                                           _dynamicUrl + "\". Status code returned: " +
                                                           response.StatusCode, null, headersData.LastModifiedDate, headersData.MimeType, response.StatusCode);
        Logging.Logger.Error("Error downloading from the following location: \"" + _dynamicUrl + "\".", error);
        throw error;
    }

    /// <summary>
    /// Builds the POST body: with UseUploadData the UploadData markup is evaluated against live
    /// data, otherwise the URL's query collection becomes an application/x-www-form-urlencoded
    /// body.
    /// </summary>
    private StringContent PrepareUploadData()
    {
        StringContent? content = null;
        if (_dynamicUrl.UseUploadData)
        {
            LiveDataContainer liveData = CreateEventDataContainer();
            Evaluator markupEval = new Evaluator();
            string realizedData = markupEval.Value(_dynamicUrl.UploadData, liveData);

            // Without an explicit Content-Type header the type is guessed from the trimmed text:
            // outer braces or brackets mean JSON, outer angle brackets mean XML, and anything
            // else, including an empty body, is plain text. For example " [1,2] " is sent as
            // application/json and "<a/>" as text/xml.
            if (!_dynamicUrl.Headers.ContainsKey("Content-Type"))
            {
                string trimmedText = realizedData.Trim();
                bool repsonseTextIsJson = (trimmedText.StartsWith('{') && trimmedText.EndsWith('}')) ||
                                            (trimmedText.StartsWith('[') && trimmedText.EndsWith(']'));
                bool responseStringIsXml = repsonseTextIsJson == false && trimmedText.StartsWith('<') && trimmedText.EndsWith('>');
                if (repsonseTextIsJson)
                {
                    content = new StringContent(realizedData, Encoding.UTF8, "application/json");
                }
                else if (responseStringIsXml)
                {
                    content = new StringContent(realizedData, Encoding.UTF8, "text/xml");
                }
                else
                {
                    content = new StringContent(realizedData, Encoding.UTF8, "text/plain");
                }
            }
            else
            {
                // StringContent given only an encoding sets its own text/plain Content-Type, so
                // that header is removed and the URL's value is added without validation, which
                // also admits values the typed header parser would reject.
                content = new StringContent(realizedData, Encoding.UTF8);
                content.Headers.Remove("Content-Type");
                content.Headers.TryAddWithoutValidation("Content-Type", _dynamicUrl.Headers["Content-Type"]);
            }
        }
        else
        {
            //HTML form data (application/x-www-form-urlencoded)
            //http://www.w3.org/TR/html4/interact/forms.html#h-17.13.4.1 
            string separator = string.Empty;
            StringBuilder uploadString = new StringBuilder();
            NameValueCollection nameValueCollection = DynamicUrlUtil.QueryCollection(_dynamicUrl, Context);
            // Each key becomes name=value and pairs are joined by '&'; the collection {q: "a b",
            // n: "1&2"} gives q=a+b&n=1%262. A null value encodes to nothing, giving "name=".
            foreach (string name in nameValueCollection.AllKeys)
            {
                uploadString.Append(separator);
                uploadString.Append(UrlEncode(name));
                uploadString.Append('=');
                uploadString.Append(UrlEncode(nameValueCollection[name]));
                separator = "&";
            }
            content = new StringContent(uploadString.ToString(), Encoding.UTF8, ApplicationXWwwFormUrlencoded);
        }

        return content;
    }

    /// <summary>
    /// Overload without cancellation; results arrive only through the events.
    /// </summary>
    public void PerformAsyncExecution()
    {
        PerformAsyncExecution(CancellationToken.None);
    }

    /// <summary>
    /// Starts ExecuteAsyncCore with events enabled on the task factory and returns at once; the
    /// returned task is not awaited, so failures reach the caller only through FatalError. A second
    /// call while busy throws, and this overload does not assign _progressAction.
    /// </summary>
    public void PerformAsyncExecution(CancellationToken cancellationToken)
    {
        lock (_lock)
        {
            if (IsBusy)
            {
                throw new InvalidOperationException("Downloader is already executing.");
            }

            // SetBusy re-enters _lock, which the current thread already holds.
            SetBusy();
            // The token is stored before the task starts, so IsDisposedOrCanceled sees it from the
            // first check on.
            _cancelToken = cancellationToken;

            Task.Factory.StartNew(() =>
            {
                return ExecuteAsyncCore(true);
            });
        }
    }
    
    public async Task<DynamicUrlDownloadResult> ExecuteAsync()
    {
        return await ExecuteAsync(null, CancellationToken.None);
    }

    public async Task<DynamicUrlDownloadResult> ExecuteAsync(CancellationToken cancelToken)
    {
        return await ExecuteAsync(null, cancelToken);
    }

    /// <summary>
    /// Awaitable entry point: it rejects a concurrent run, stores the progress sink and token, runs
    /// ExecuteAsyncCore without events so failures throw, and returns null when the run was
    /// canceled.
    /// </summary>
    public async Task<DynamicUrlDownloadResult> ExecuteAsync(IProgress<DynamicUrlDownloaderProgressEventArgs>? progressAction, CancellationToken cancellationToken)
    {
        if (IsBusy)
        {
            throw new InvalidOperationException("Downloader is already executing.");
        }

        SetBusy();
        _progressAction = progressAction;
        _cancelToken = cancellationToken;


        var result = await ExecuteAsyncCore(false);
        // Records a result stream other than the download stream so Dispose closes it too.
        ConditionallySetResultStream(result);

        return result;
    }

    /// <summary>
    /// The download stream is excluded because Dispose already closes it, and deletes its temp
    /// file, through _downloadStream; a null result or a null stream changes nothing.
    /// </summary>
    private void ConditionallySetResultStream(DynamicUrlDownloadResult? result)
    {
        if (result?.Stream != null && !ReferenceEquals(result.Stream, _downloadStream))
        {
            _resultStream = result.Stream;
        }
    }

    /// <summary>
    /// Async HTTP GET or POST: the headers are awaited first, Connected is raised on success, and
    /// the body stream is optionally throttled and then copied into the download stream by
    /// OnGotStream, which builds the result.
    /// </summary>
    private async Task<DynamicUrlDownloadResult?> ExecuteHttpAsync()
    {
        HttpMethod? method;
        if (_dynamicUrl.Method == DynamicUrl.RequestMethod.Post)
        {
            method = HttpMethod.Post;
        }
        else if (_dynamicUrl.Method == DynamicUrl.RequestMethod.Get)
        {
            method = HttpMethod.Get;
        }
        else
        {
            throw new InvalidOperationException($"Did not understand request method \"{_dynamicUrl.Method.ToString()}\".");
        }

        HttpRequestMessage request = CreateHttpRequest(DynamicUrlUtil.ToUri(_dynamicUrl, Context), _dynamicUrl,
                                                        method,
                                                        out var httpClient);
        try
        {
            if (method == HttpMethod.Post)
            {
                var content = PrepareUploadData();
                request.Content = content;
            }

            // ResponseHeadersRead returns once the headers arrive, so the body is read
            // incrementally by the copy loop instead of being buffered by HttpClient.
            var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, _cancelToken);
            
            DynamicUrlDownloadResult? result; 
            if (response.IsSuccessStatusCode)
            {
                // A cancel or dispose during the send drops the response and yields null.
                if (IsDisposedOrCanceled)
                {
                    response?.Dispose();
                    return null;
                }

                // Connected is raised as soon as the status shows success, before any of the body
                // is read.
                PostConnected();
                var streamRaw = await response.Content.ReadAsStreamAsync(_cancelToken);
                if (IsDisposedOrCanceled)
                {
                    response?.Dispose();
                    await streamRaw.DisposeAsync();
                    return null;
                }

                // Wraps the body in a ThrottledStream when the MaxHTTPBandwidth variable is set.
                streamRaw = HandleMaxBandwidthVariable(streamRaw);

                var headerData = HttpResponseHeadersData.Create(response);
                result = await OnGotStream(headerData, streamRaw);
            }
            else
            {
                // Non-success statuses either become a not-modified result or throw.
                result = HandleAsyncHttpResponseError(response);
            }

            return result;
        }
        finally
        {
            request?.Dispose();
        }
    }

    /// <summary>
    /// MaxHTTPBandwidth is read in thousands of bytes per second, so "500" caps reads at 500,000
    /// bytes per second. A value that is not an integer falls back to 10,000, which is 10,000,000
    /// bytes per second, and logs a warning; with no variable or no context the stream is returned
    /// unwrapped.
    /// </summary>
    private Stream HandleMaxBandwidthVariable(Stream responseStream)
    {
        var maxBandwidthVal = string.Empty;
        if(Context != null && Context.TryGetVariableValue("MaxHTTPBandwidth", out maxBandwidthVal))
        {
            int maxBandwidthParsed;
            bool parsed = Int32.TryParse(maxBandwidthVal, out maxBandwidthParsed);
            if(!parsed)
            {
                maxBandwidthParsed = 10 * 1000;
                Logging.Logger.Warn("Unable to read MaxHTTPBandwidth value. It is not an integer or non numeric. Defaulting to max bandwidth of 10MB/sec.");
            }
            int maxBytesPerSecond = maxBandwidthParsed * 1000;
            responseStream = new ThrottledStream(responseStream) { MaximumBytesPerSecond = maxBytesPerSecond };
        };

        return responseStream;
    }

    /// <summary>
    /// Applies the same 304 rule as HandleHttpResponse, but throws without logging and leaves the
    /// log entry to ExecuteAsyncCore's catch block.
    /// </summary>
    private DynamicUrlDownloadResult? HandleAsyncHttpResponseError(HttpResponseMessage response)
    {
        var httpStatusCode = response?.StatusCode;
        var headersData = HttpResponseHeadersData.Create(response);
        DynamicUrlDownloadResult? result;
        if (httpStatusCode == HttpStatusCode.NotModified && (IfModifiedSince.HasValue || !string.IsNullOrWhiteSpace(IfNoneMatch)))
        {
            result = new DynamicUrlDownloadResult(this, null, null, headersData, true);
        }
        else
        {
            throw new DynamicUrlDownloadException(this,
                "Error downloading from the following location: \"" + _dynamicUrl +
                "\". Status code returned: " + response.StatusCode, null, headersData.LastModifiedDate, headersData.MimeType, response.StatusCode);
        }

        return result;
    }


    /// <summary>
    /// Shared async dispatcher. With raiseEvents, completion and failure are posted as events and
    /// exceptions go no further; without it, exceptions propagate and those that are not
    /// DynamicUrlDownloadException get wrapped. Cancellation is swallowed in both modes and returns
    /// whatever result was already set, normally null, and the finally block clears the busy flag
    /// on every exit.
    /// </summary>
    private async Task<DynamicUrlDownloadResult?> ExecuteAsyncCore(bool raiseEvents)
    {
        DynamicUrlDownloadResult? result = null;
        try
        {
            if (_dynamicUrl.Method == DynamicUrl.RequestMethod.Sql)
            {
                result = await RetrieveSqlAsync();
            }
            else if (String.IsNullOrEmpty(_dynamicUrl.Path) || DynamicUrlUtil.IsFile(_dynamicUrl, Context))
            {
                result = await OpenFileOrDirectoryAsync();
            }
            else if (DynamicUrlUtil.IsSftp(_dynamicUrl, Context) || DynamicUrlUtil.IsFtp(_dynamicUrl, Context))
            {
                // Progress<T> posts its callbacks through the synchronization context captured
                // here, or through the thread pool when there is none, so remote progress can
                // reach PostProgress asynchronously.
                IProgress<DynamicUrlDownloaderProgressEventArgs> onProgress = new Progress<DynamicUrlDownloaderProgressEventArgs>(PostProgress);
                result = await RetrieveSftpFtpAsync(onProgress);
            }
            else
            {
                if (_dynamicUrl.Method == DynamicUrl.RequestMethod.WebDAV)
                {
                    throw new NotSupportedException("Exchange is no longer supported");
                }

                if (_dynamicUrl.IsContent)
                {
                    result = await RetrieveContentDataAsync();
                }
                else if (_dynamicUrl.IsResource)
                {
                    result = await RetrieveResourceDataAsync();
                }
                else if (_dynamicUrl.IsUdp)
                {
                    // UDP retrieval is synchronous and can block the running thread for about 20
                    // seconds while it waits for a first payload.
                    result = RetrieveUdpData(_dynamicUrl.Path);
                }
                else
                {
                    result = await ExecuteHttpAsync();
                }
            }

            // Completed is posted only for background runs; awaited runs return the result
            // directly.
            if (raiseEvents) PostCompleted(result);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception e)
        {
            var message = "Error downloading from the following location: \"" + _dynamicUrl + "\".";
            Logging.Logger.Error(message, e);

            if (raiseEvents)
            {
                PostFatalError(message, e);
            }
            else
            {
                // DynamicUrlDownloadException instances pass through unchanged so their status
                // code and header data survive; any other exception is wrapped with the URL
                // message.
                if (!(e is DynamicUrlDownloadException))
                {
                    throw new DynamicUrlDownloadException(this, message, e);
                }
                throw;
            }
        }
        finally
        {
            // Clears busy even when PostCompleted skipped doing so because the downloader was
            // disposed or canceled.
            if (IsBusy)
            {
                UnsetBusy();
            }
        }
        return result;
    }

    /// <summary>
    /// Takes a snapshot of the adapter's payload, which must be a byte array or the cast throws,
    /// and stores it in the shared UDP cache under the URL path with the adapter's timestamp;
    /// returns false while the adapter has nothing to give.
    /// </summary>
    private bool TryGetUdpPayload(IDataAdapter udpAdapter)
    {
        object payLoad;
        DateTime timeStamp;
        string source;
        if (udpAdapter.GetPayloadCopy(out source, out payLoad, out timeStamp))
        {
            MemoryStream data = new MemoryStream((byte[]) payLoad, false);
            UDPDataCache.AddOrReplaceDocument(_dynamicUrl.Path, data, timeStamp);
            return true;
        }
        return false;
        
    }

    private string DomainAndUser
    {
        get
        {
            if (!String.IsNullOrEmpty(_dynamicUrl.Domain))
            {
                return _dynamicUrl.Domain.ToLower() + @"\" + _dynamicUrl.Username.ToLower();
            }
            return _dynamicUrl.Username.ToLower();
        }
    }

    /// <summary>
    /// The SQL downloader is kept in a field so that Dispose releases it.
    /// </summary>
    private DynamicUrlDownloadResult RetrieveSql()
    {
        _sqlDownloader = new SqlDbDownloader(DownloadContext.DatabaseConnectionFactory, _dynamicUrl);
        DbDataReader data = _sqlDownloader.RetrieveSql(CreateEventDataContainer());

        return new DynamicUrlDownloadResult(this, data);
    }

    /// <summary>
    /// Async counterpart of RetrieveSql; the query receives the execution's cancellation token.
    /// </summary>
    private async Task<DynamicUrlDownloadResult> RetrieveSqlAsync()
    {
        _sqlDownloader = new SqlDbDownloader(DownloadContext.DatabaseConnectionFactory, _dynamicUrl);
        DbDataReader dataReader = await _sqlDownloader.RetrieveSqlAsync(CreateEventDataContainer(), _cancelToken);
        return new DynamicUrlDownloadResult(this, dataReader);
    }

    /// <summary>
    /// Downloads over SFTP or FTP through RemoteFileDownloader and forwards its Connected event as
    /// this instance's. Cancellation propagates; other failures are wrapped in
    /// DynamicUrlDownloadException unless the downloader was disposed or canceled meanwhile, in
    /// which case the error is dropped and null is returned.
    /// </summary>
    private async Task<DynamicUrlDownloadResult> RetrieveSftpFtpAsync(IProgress<DynamicUrlDownloaderProgressEventArgs>? progressAction)
    {
        DynamicUrlDownloadResult? downloadResult = null;
        var dynamicUrl = _dynamicUrl;
        SftpConnectionProperties connProperties = DynamicUrlUtil.ToRemoteConnectionProperties(dynamicUrl, Context);
        RemoteFileDownloader downloader = new RemoteFileDownloader(dynamicUrl, connProperties, DownloadContext.LayerFactory, progressAction, _cancelToken);
        // Subscribed only for this call and removed in the finally block, so the remote
        // downloader's event no longer points back here.
        downloader.Connected += RemoteDownloader_Connected;

        try
        {
            var fileResult = await downloader.ExecuteAsync();
            // The remote downloader's stream and file path go into the result as they are.
            downloadResult = new DynamicUrlDownloadResult(this, fileResult.Stream, fileResult.FilePath);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (FileNotFoundException fnfe)
        {
            if (!IsDisposedOrCanceled)
            {
                var error = $"File not found downloading from {_dynamicUrl}.";
                throw new DynamicUrlDownloadException(this, error, fnfe);
            }
        }
        catch (Exception error)
        {
            if (!IsDisposedOrCanceled)
            {
                // The remote downloader's own FatalErrorMessage becomes the message, with the
                // caught exception kept as the inner one.
                throw new DynamicUrlDownloadException(this, downloader.FatalErrorMessage, error);
            }
        }
        finally
        {
            downloader.Connected -= RemoteDownloader_Connected;
            downloader.Dispose();
        }

        return downloadResult;
    }
    /// <summary>
    /// Synchronous content retrieval; if the downloader was disposed or canceled meanwhile, the
    /// stream is closed and null returned.
    /// </summary>
    private DynamicUrlDownloadResult RetrieveContentData()
    {
        ContentDataRetriever downloader = new ContentDataRetriever(_dynamicUrl, Context, _downloadService);
        var stream = downloader.Execute();
        if (IsDisposedOrCanceled)
        {
            stream.Close();
            return null;
        }

        return new DynamicUrlDownloadResult(this, stream, null);
    }

    /// <summary>
    /// Async content retrieval with the same dispose-or-cancel check on the stream it gets back.
    /// </summary>
    private async Task<DynamicUrlDownloadResult> RetrieveContentDataAsync()
    {
        ContentDataRetrieverTask task = new ContentDataRetrieverTask(_dynamicUrl, Context, _downloadService);

        var stream = await task.ExecuteAsync();
        if (IsDisposedOrCanceled)
        {
            stream.Close();
            return null;
        }

        return new DynamicUrlDownloadResult(this, stream, null);
    }

    /// <summary>
    /// Synchronous resource retrieval; a dispose or cancel during it closes the stream and returns
    /// null.
    /// </summary>
    private DynamicUrlDownloadResult RetrieveResourceData()
    {
        ResourceDataRetriever downloader = new ResourceDataRetriever(_dynamicUrl, Context, _downloadService);

        var stream = downloader.Execute();
        if (IsDisposedOrCanceled)
        {
            stream.Close();
            return null;
        }

        return new DynamicUrlDownloadResult(this, stream, null);
    }
    /// <summary>
    /// Async resource retrieval with the same dispose-or-cancel check.
    /// </summary>
    private async Task<DynamicUrlDownloadResult> RetrieveResourceDataAsync()
    {
        ResourceDataRetrieverTask task = new ResourceDataRetrieverTask(_dynamicUrl, Context, _downloadService);

        var stream = await task.ExecuteAsync();
        if (IsDisposedOrCanceled)
        {
            stream.Close();
            return null;
        }

        return new DynamicUrlDownloadResult(this, stream, null);
    }

    /// <summary>
    /// Serves the document for path from the shared UDP cache after trying to refresh it from the
    /// path's adapter; a previously cached copy is still used when no new payload arrives in time.
    /// </summary>
    private DynamicUrlDownloadResult RetrieveUdpData(string path)
    {
        IDataAdapter? udpAdapter = GetUdpAdapter(path);
        if (udpAdapter == null)
        {
            string errorMessgae = "Unable to get UDP adapter.";
            throw new DynamicUrlDownloadException(this, errorMessgae);
        }

        // With no payload ready it polls every 20 ms; the counter starts at 1000 and is
        // decremented before each test, so there are at most 999 more tries, about 20 seconds,
        // before the cache is read anyway.
        if (!TryGetUdpPayload(udpAdapter))
        {
            int tryCountDown = 1000;
            while ((tryCountDown = tryCountDown - 1) > 0)
            {
                System.Threading.Thread.Sleep(20);
                if (TryGetUdpPayload(udpAdapter))
                {
                    break;
                }
            }
        }

        CachedUDPDocument? cacheData = UDPDataCache.GetDocument(path);
        if (cacheData != null)
        {
            // DateTime.Now is compared with the document's UpdateTime; the document is fresh when
            // younger than UdpTtl, or at any age when UdpTtl is zero. With a UdpTtl of 5 seconds,
            // a document updated 3 seconds ago is returned and one updated 7 seconds ago throws as
            // stale.
            if (DateTime.Now - cacheData.UpdateTime < UdpTtl || IsNeverStale)
            {
                // Copies the cached data into a new stream sized to its length and rewinds it, so
                // each caller gets its own stream and position.
                Stream memoryStream = new MemoryStream((int)cacheData.Data.Length);
                cacheData.Data.CopyTo(memoryStream);
                memoryStream.Seek(0, SeekOrigin.Begin);
                return new DynamicUrlDownloadResult(this, memoryStream, null);
            }
            // A cached document older than UdpTtl is treated as an error, not as a fallback.
            string errorMessgae = "Last cached version of document " + path + " is stale.";
            throw new DynamicUrlDownloadException(this, errorMessgae);
        }

        string notFoundMessage = "Document not found. " + path + " is not in the cache";
        throw new DynamicUrlDownloadException(this, notFoundMessage);
    }

    /// <summary>
    /// Gets the adapter for path from the service's shared manager; the local function builds a
    /// UDPDataAdapter with path as its source for when the manager needs a new one.
    /// </summary>
    private IDataAdapter GetUdpAdapter(string path)
    {
        var adapterManager = _downloadService.DataAdapterManager;

        IDataAdapter createNew()
        {
            var udpAdapter = new UDPDataAdapter();
            udpAdapter.SetSource(path);
            return udpAdapter;
        }

        return adapterManager.GetOrCreateAdapter(path, (Func<IDataAdapter>)createNew);
    }

    #region Download event helpers and handlers

    /// <summary>
    /// Exceptions from Connected handlers are logged and swallowed so a failing subscriber cannot
    /// stop the download.
    /// </summary>
    private void PostConnected()
    {
        try
        {
            OnConnected(EventArgs.Empty);
        }
        catch (Exception error)
        {
            Logging.Logger.Warn("Unexpected error during OnConnected callback.", error);
        }
    }

    /// <summary>
    /// Reports to the progress sink first, then raises the event. OperationCanceledException is
    /// rethrown so a subscriber can stop the copy loop; other handler errors are only logged.
    /// </summary>
    private void PostProgress(DynamicUrlDownloaderProgressEventArgs args)
    {
        try
        {
            _progressAction?.Report(args);
            OnProgress(args);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception error)
        {
            Logging.Logger.Warn("Unexpected error during OnProgress callback.", error);
        }
    }

    /// <summary>
    /// Clears busy and raises Completed unless the downloader was disposed or canceled, in which
    /// case nothing is raised.
    /// </summary>
    private void PostCompleted(DynamicUrlDownloadResult? result)
    {
        lock (_lock)
        {
            if (IsDisposedOrCanceled) //this should only ever get hit when app-initiated explicit cancel stuff happens
            {
                return;
            }
            UnsetBusy();
        }

        try
        {
            OnCompleted(FieldEventArgs.Create(result));
        }
        catch (Exception error)
        {
            Logging.Logger.Warn("Unexpected error during OnCompleted callback.", error);
        }
    }

    /// <summary>
    /// Like PostCompleted it stays silent after a dispose or cancel; a DynamicUrlDownloadException
    /// is passed on as is, anything else is wrapped with message, and errors thrown by handlers are
    /// logged.
    /// </summary>
    private void PostFatalError(string message, Exception error)
    {
        DynamicUrlDownloadException downloadError;
        lock (_lock)
        {
            if (IsDisposedOrCanceled)
            {
                return;
            }
            if (IsBusy)
            {
                UnsetBusy();
            }

            downloadError = error as DynamicUrlDownloadException ?? new DynamicUrlDownloadException(this, message, error);
        }

        try
        {
            OnFatalError(FieldEventArgs.Create(downloadError));
        }
        catch (Exception error2)
        {
            Logging.Logger.Warn("Unexpected error during OnFatalError callback.", error2);
        }
    }

    #endregion

    #region LOCAL

    /// <summary>
    /// Opens the local file or directory, then decides whether to copy it: a FileStream that is not
    /// on a local drive, or any stream that is neither a FileStream nor a MemoryStream, is copied
    /// into the download stream and that copy becomes the result; local files and directory
    /// listings are returned as they are.
    /// </summary>
    private async Task<DynamicUrlDownloadResult> OpenFileOrDirectoryAsync()
    {
        var r = OpenFileOrDirectoryUnchecked();
        bool needAsyncStream = r.Stream switch
        {
            FileStream fs => !IO.IsOnLocalDrive(fs.Name),
            MemoryStream _ => false,
            null => false,
            _ => true //ThrottledStream, or WhateverStreamThatIsNotAMemoryStream
        };

        // Returns null before raising Connected if a dispose or cancel arrived during the open.
        if (IsDisposedOrCanceled)
        {
            return null;
        }

        PostConnected();

        if (IsDisposedOrCanceled)
        {
            return null;
        }

        if (needAsyncStream)
        {
            // The copy carries the MIME type, modification time and ETag taken from the first
            // result.
            return await OnGotStream(r.MimeType, r.LastModifiedDate, r.ETag, r.Stream!);
        }

        return r;
    }

    /// <summary>
    /// Synchronous local open used by Execute and by OpenFileOrDirectoryAsync. It throws on an
    /// empty path or an unresolvable one, the latter with a NotFound status code; a directory
    /// yields an XML listing, and a file yields an open read stream, or no stream when
    /// If-Modified-Since shows it unchanged.
    /// </summary>
    [Obsolete("Use the asynchronous method when calling outside this instance to prevent deadlock.")]
    private DynamicUrlDownloadResult OpenFileOrDirectoryUnchecked()
    {
        HttpStatusCode? statusCodeResult;
        statusCodeResult = null;

        string path = _dynamicUrl.Path;

        if (String.IsNullOrEmpty(path))
        {
            throw new InvalidOperationException("Empty URL.");
        }

        // Determine if UNC username/password was provided. If so, make sure connection is made per UNC URI+login. Note that we can't just userinfo here - otherwise the uri+user+pass combo would stick per PC - i.e. Jane's downloader can't use a password of another person's userinfo
        if (!String.IsNullOrEmpty(DomainAndUser))
        {
            // With credentials, a connection to the directory part of the path is made before the
            // lookup so that later file access uses that login; a failure is only logged and the
            // open goes on.
            NETRESOURCE nr = new NETRESOURCE();
            nr.RType = 0x0001; // RESOURCETYPE_DISK
            nr.LocalName = String.Empty;
            nr.Provider = String.Empty;
            // GetDirectoryName of \\server\share\file.xml gives \\server\share, the share the
            // login is attached to.
            nr.RemoteName = System.IO.Path.GetDirectoryName(path);

            int result = Net.WNetAddConnection2(nr, _dynamicUrl.GetPasswordAsClearText(), DomainAndUser, 0);
            if (Net.ShouldLogNetError(result))
            {
                Logging.Logger.Warn("WNetAddConnection2 failed with error code " + result + ". Path: \"" + path + "\"",
                            new Win32Exception(result));
            }
        }

        // URL path can now find up to 3 levels to find a unique path on the file system
        path = DynamicUrlUtil.FindFileOrDirectory(_dynamicUrl, Context);
        
        // An empty resolution means nothing matched; the exception carries NotFound so callers can
        // handle it like an HTTP 404.
        if (String.IsNullOrEmpty(path))
        {
            throw new DynamicUrlDownloadException(this, "File not found: " + _dynamicUrl.Path + ".", null, null, null, HttpStatusCode.NotFound);
        }


        DateTime? lmt = null;
        Stream? stream = null;
        bool status = true;
        if (System.IO.Directory.Exists(path))
        {
            stream = GetDirectoryContents(path);
        }
        else
        {
            var writeTime = File.GetLastWriteTimeUtc(path);
            var creationTime = File.GetCreationTimeUtc(path);
            // The later of write time and creation time counts as the modification time, so a file
            // copied in with an old write time but a new creation time still reads as changed.
            lmt = (writeTime > creationTime) ? writeTime : creationTime;

            // When CompareTimeStamps of IfModifiedSince against that time is zero or positive, the
            // file counts as unchanged, no stream is opened and the result is flagged as not
            // modified.
            if (IfModifiedSince.HasValue && TimeUtil.CompareTimeStamps(IfModifiedSince.Value, lmt.Value) >= 0)
            {
                statusCodeResult = HttpStatusCode.NotModified;
                status = false;
            }

            // FileShare.ReadWrite lets other processes keep the file open for writing while this
            // stream reads it.
            if (status)
            {
                //NOTE: Don't use using...File.Read is cached in the browser
                stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
        }

        // Only the If-Modified-Since check above can produce NotModified, so If-None-Match alone
        // never marks a local file as not modified.
        bool isNotModified = (IfModifiedSince.HasValue || !String.IsNullOrWhiteSpace(IfNoneMatch)) && statusCodeResult == HttpStatusCode.NotModified;
        
        // A dispose or cancel during the open yields a result without a stream.
        Stream? liveStream = !IsDisposedOrCanceled ? stream : null;


        return new DynamicUrlDownloadResult(this, liveStream, lmt, isNotModified);
    }

    /// <summary>
    /// Renders the directory as indented XML: a Directory root with a Path attribute and one Entry
    /// per visible child holding Name, Type (Directory or File), Extension, URL (the full path) and
    /// the last write time in local and UTC form. Hidden and system entries are skipped, and times
    /// use the current culture's default format.
    /// </summary>
    private static MemoryStream GetDirectoryContents(string path)
    {
        MemoryStream data = null;
        try
        {
            data = new MemoryStream();

            XmlWriterSettings xmlWriter = new XmlWriterSettings();
            xmlWriter.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(data, xmlWriter))
            {
                // Passing true writes standalone="yes" in the XML declaration.
                writer.WriteStartDocument(true);
                writer.WriteStartElement(DirectoryContentsDirectoryNodeName);
                writer.WriteAttributeString(DirectoryContentsDirectoryPathAttributeName, path);

                var dirInfo = new DirectoryInfo(path);
                foreach (FileSystemInfo info in dirInfo.GetFileSystemInfos())
                {
                    if ((info.Attributes & (FileAttributes.System | FileAttributes.Hidden)) == 0)
                    {
                        writer.WriteStartElement(DirectoryContentsEntryNodeName);
                        writer.WriteElementString(DirectoryContentsEntryNameNodeName, info.Name);
                        writer.WriteElementString(DirectoryContentsEntryTypeNodeName,
                                                  (info.Attributes & FileAttributes.Directory) != 0
                                                      ? DirectoryContentsEntryTypeDirectoryValue
                                                      : DirectoryContentsEntryTypeFileValue);
                        writer.WriteElementString(DirectoryContentsEntryExtensionNodeName, info.Extension);
                        writer.WriteElementString(DirectoryContentsEntryUrlNodeName, info.FullName);
                        writer.WriteElementString(DirectoryContentsEntryLastWriteTimeNodeName, info.LastWriteTime.ToString());
                        writer.WriteElementString(DirectoryContentsEntryLastWriteTimeUtcNodeName, info.LastWriteTimeUtc.ToString());
                        writer.WriteEndElement();
                    }
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }

            // XmlWriterSettings.CloseOutput defaults to false, so disposing the writer flushes it
            // but leaves the memory stream open for this rewind.
            data.Seek(0, SeekOrigin.Begin);

            return data;
        }
        catch
        {
            // On failure the partial stream is released before the exception is rethrown.
            data?.Dispose();

            throw;
        }
    }

    #endregion

    #region Generic Download helpers

    /// <summary>
    /// HTTP overload: the file name, length fallback and metadata come from the response headers.
    /// </summary>
    private async Task<DynamicUrlDownloadResult> OnGotStream(HttpResponseHeadersData headersData, Stream liveStream)
    {
        return await OnGotStreamCore(headersData, null, null, null, liveStream);
    }

    /// <summary>
    /// Local-file overload: the caller supplies the metadata and there is no header data.
    /// </summary>
    private async Task<DynamicUrlDownloadResult> OnGotStream(string? mimeType, DateTime? lastModified, string? eTag, Stream liveStream)
    {
        return await OnGotStreamCore(null, mimeType, lastModified, eTag, liveStream);
    }

    /// <summary>
    /// Copies liveStream into a new download stream in chunks, reporting progress after each read,
    /// then rewinds the copy and wraps it in a result with the temp path. The copy is stored in
    /// _downloadStream before reading starts, so Dispose cleans it up even when the loop is
    /// abandoned. Returns null at any dispose-or-cancel check and also when liveStream is null.
    /// </summary>
    private async Task<DynamicUrlDownloadResult?> OnGotStreamCore(HttpResponseHeadersData? headersData, string? mimeType, DateTime? lastModified, string? eTag, Stream? liveStream)
    {
        DynamicUrlDownloadResult? result = null;

        if (IsDisposedOrCanceled)
        {
            return null;
        }

        // The temp file takes its extension from the Content-Disposition file name when the
        // response provides one.
        Stream? downloadStream = CreateDownloadStream(headersData?.FileNameFromContentDisposition, out var tempPath);
        if (IsDisposedOrCanceled)
        {
            //NOTE: This should only happen when the user clicks cancel, because we're in modal UI mode
            DisposeDownloadStream(downloadStream, tempPath);
            return null;
        }
        
        _downloadStream = downloadStream;
        _downloadTempPath = tempPath;

        // The length comes from the stream when it can report one; -1 means unknown, and the
        // Content-Length header is tried next. It can stay -1, and progress events then carry -1
        // as the total.
        long length = DynamicUrlDownloaderUtil.ContentLengthFromStream(liveStream);

        if (length == -1 && headersData != null)
        {
            if (headersData.ContentLength.HasValue)
            {
                length = headersData.ContentLength.Value;
            }
        }

        if (liveStream != null)
        {
            ThrottledStream? tthrottledStream = liveStream as ThrottledStream;
            // A throttled source is read in buffers of twice its chunk size, anything else in 8 KB
            // buffers; a ChunkBufferSize of 4096 gives an 8192-byte buffer.
            var chuckSize = tthrottledStream != null ? tthrottledStream.ChunkBufferSize * 2 : (long)(1024 * 8);

            byte[] buffer = new byte[chuckSize];
            long byteReadSoFar = 0;

            var bytesRead = await liveStream.ReadAsync(buffer, 0, buffer.Length, _cancelToken);
            while (bytesRead > 0)
            {
                byteReadSoFar = byteReadSoFar + bytesRead;
                // Progress carries the running total and the expected length; a 20,000-byte body
                // read in 8 KB chunks reports 8192, 16384 and then 20000.
                DynamicUrlDownloaderProgressEventArgs progressArgs = new DynamicUrlDownloaderProgressEventArgs(byteReadSoFar, length, UserState);
                PostProgress(progressArgs);

                // Checked after the progress callback, so a handler that disposes or cancels stops
                // the copy before the chunk is written.
                if (IsDisposedOrCanceled)
                {
                    return null;
                }
                // Only the bytes actually read are written, since the last chunk is usually
                // shorter than the buffer.
                await _downloadStream.WriteAsync(buffer, 0, bytesRead, _cancelToken);
                if (IsDisposedOrCanceled)
                {
                    return null;
                }
                bytesRead = await liveStream.ReadAsync(buffer, 0, buffer.Length, _cancelToken);
            }
            // Rewound so the result is read from the first byte.
            _downloadStream.Seek(0, SeekOrigin.Begin);

            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Finished downloading file from \"" + (_dynamicUrl?.ToString() ?? string.Empty) + "\". Total bytes received: " + byteReadSoFar);
            }
            Stream s = _downloadStream;
            // HTTP copies take their metadata from the headers; local copies use the passed
            // modification time, ETag and MIME type.
            result = headersData != null ? new DynamicUrlDownloadResult(this, s, tempPath, headersData) : new DynamicUrlDownloadResult(this, s, tempPath, lastModified, eTag, mimeType);
        }

        return result;
    }


    /// <summary>
    /// Best effort: a temp file in the system temp folder with a random name, created with
    /// CreateNew so an existing file is never reused. If any step fails, a memory stream is used
    /// instead and tempPath becomes null.
    /// </summary>
    private Stream? CreateDownloadStream(string? fileNameFromContentDisposition, out string? tempPath)
    {
        Stream? result = null;
        try //Make best-effort attempt to create a temporary file to hold the downloaded data
        {
            tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            // The extension comes from the Content-Disposition name, or else the resolved URL
            // path; report.csv turns a random name such as abc.xyz into abc.csv when
            // IO.IsValidExtension accepts ".csv".
            string realizedFileName = fileNameFromContentDisposition;
            if (string.IsNullOrWhiteSpace(realizedFileName))
            {
                realizedFileName = DynamicUrlUtil.GetResolved(_dynamicUrl, Context).Path;
            }

            try
            {
                string extension = System.IO.Path.GetExtension(realizedFileName);

                if (IO.IsValidExtension(extension))
                {
                    tempPath = Path.ChangeExtension(tempPath, extension);
                }
            }
            catch (Exception extEx)
            {
                // An extension that cannot be read is only logged, and the random name is kept.
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.DebugFormat("Cannot retrieve extension from path \"{0}\": {1}", realizedFileName, extEx);
                }
            }

            result = new FileStream(tempPath, FileMode.CreateNew);
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Temporary file for downloaded data: \"" + ((FileStream)result).Name + "\".");
            }
        }
        catch (Exception error)
        {
            Logging.Logger.Warn("Couldn't create a file stream for downloading. Using a memory stream instead.", error);
            // Disposes a stream that was created before a later step failed.
            result?.Dispose();

            result = new MemoryStream();
            tempPath = null;
        }

        return result;
    }

    #endregion

    /// <summary>
    /// True once Dispose has run or the current token requests cancellation; read under the lock so
    /// it agrees with Dispose's swap of the fields.
    /// </summary>
    private bool IsDisposedOrCanceled
    {
        get
        {
            lock (_lock)
            {
                return IsDisposed || _cancelToken.IsCancellationRequested;
            }
        }
    }

    #region RemoteFileDownloader event handlers

    /// <summary>
    /// Forwards the remote downloader's connection as this instance's Connected event, with the
    /// same exception guard.
    /// </summary>
    private void RemoteDownloader_Connected(object sender, EventArgs e)
    {
        PostConnected();
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Builds the request for location and chooses an HttpClient. For a cloud URI accepted by
    /// CloudServerWhitelist, when an access token is available, a Bearer token and the context's
    /// extra headers are sent and no credential is used; otherwise credentials come from the URL's
    /// user name and password, and user info embedded in the URI takes precedence over them.
    /// </summary>
    private HttpRequestMessage CreateHttpRequest(Uri location, DynamicUrl dynamicUrl, HttpMethod method, out HttpClient httpClient)
    {
        HttpRequestMessage webRequest = new HttpRequestMessage(method, location);

        var accessToken = DownloadContext?.AccessToken;
        CredentialInfo? credential = null;

        if (!string.IsNullOrEmpty(accessToken) && CloudServerWhitelist.IsZalvatroCloudUri(location))
        {
            webRequest.Headers.Add("Authorization", "Bearer " + accessToken);
            var headers = DownloadContext.Headers ?? Array.Empty<(string, string)>();
            foreach (var entry in headers)
            {
                var name = entry.Item1;
                var value = entry.Item2;
                webRequest.Headers.Add(name, value);
            }
        }
        else
        {
            // See http://msdn2.microsoft.com/en-us/library/system.net.networkcredential.aspx
            if (!String.IsNullOrEmpty(dynamicUrl.Username) || !String.IsNullOrEmpty(dynamicUrl.Password))
            {
                credential = new CredentialInfo(dynamicUrl.Username.ToLower(), dynamicUrl.GetPasswordAsClearText(), dynamicUrl.Domain);
            }

            if (!string.IsNullOrEmpty(location.UserInfo) && !String.IsNullOrEmpty(location.UserInfo))
            {
                // Split at the first colon only, so "user:pa:ss" gives user "user" and password
                // "pa:ss"; user info without a colon is ignored. The user name is lower-cased in
                // both sources.
                string[] userInfoParts = location.UserInfo.Split(':', 2);
                if (userInfoParts.Length == 2)
                {
                    credential = new CredentialInfo(userInfoParts[0].ToLower(), userInfoParts[1], dynamicUrl.Domain);
                }
            }
        }
       
        // Keep-Alive and User-Agent are added to every request, before any headers the URL
        // specifies.
        webRequest.Headers.Add("Keep-Alive", "True");
        webRequest.Headers.Add("User-Agent", WebUserAgent);

        var ifModifiedSince = IfModifiedSince;
        var ifNoneMatch = IfNoneMatch;
        if (ifModifiedSince != null)
        {
            var ifModifiedSinceIncomingDt = (DateTime)ifModifiedSince;
            // Converted to UTC and marked Utc so the header is formatted as GMT; ToUniversalTime
            // treats a value of Unspecified kind as local time.
            webRequest.Headers.IfModifiedSince = DateTime.SpecifyKind(ifModifiedSinceIncomingDt.ToUniversalTime(), DateTimeKind.Utc);
        }

        if (!String.IsNullOrWhiteSpace(ifNoneMatch))
        {
            // Added without validation, so an ETag that is not in strict quoted form is still
            // sent.
            webRequest.Headers.TryAddWithoutValidation("If-None-Match", ifNoneMatch);
        }

        webRequest = AddHttpRequestHeaders(dynamicUrl, webRequest);

        var timeout = DynamicUrlDownloaderUtil.Timeout;
        // The client is chosen after the headers are set; the factory receives the URL path, the
        // credential (possibly null) and the shared timeout.
        httpClient = ClientFactory.GetHttpClient(dynamicUrl.Path, credential, timeout, true);
        return webRequest;
    }

    /// <summary>
    /// Copies the URL's custom headers onto the request. Headers that WebHeaderCollection classes
    /// as restricted are handled one by one: Accept, Expect, Host and Referer go through the
    /// validating Add, Content-Type through TryAddWithoutValidation, and any other restricted
    /// header is logged and skipped. Unrestricted headers use Add, which throws on a value it
    /// cannot parse.
    /// </summary>
    private static HttpRequestMessage AddHttpRequestHeaders(DynamicUrl dynamicUrl, HttpRequestMessage httpRequest)
    {
        //Add the Http headers
        //NOTE: There is a lack of official documentation regarding restricted headers that may be passed to HttpWebRequest.Headers.Add(...).
        //See: http://msdn.microsoft.com/en-us/library/z66e0w9x.aspx
        //See: msdn/KB812639

        foreach (string? name  in dynamicUrl.Headers.Keys)
        {
            string? value = dynamicUrl.Headers[name];

            //NOTE: MSDN website doesn't list them but these headers, should intercepted in our wrapper
            //      around Http request, which includes exception handling and logging
            if (WebHeaderCollection.IsRestricted(name))
            {
                if (name.Equals("Accept", StringComparison.OrdinalIgnoreCase))
                {
                    httpRequest.Headers.Add("Accept", dynamicUrl.Headers[name]);
                }
                else if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    // Content-Type belongs to the content headers, so on the request headers only
                    // the non-throwing TryAddWithoutValidation is used; POST bodies get their
                    // Content-Type from PrepareUploadData.
                    httpRequest.Headers.TryAddWithoutValidation("Content-Type", value);
                }
                else if (name.Equals("Expect", StringComparison.OrdinalIgnoreCase))
                {
                    httpRequest.Headers.Add("Expect", value);
                }
                else if (name.Equals("Host", StringComparison.OrdinalIgnoreCase))
                {
                    httpRequest.Headers.Add("Host", value);
                }
                else if (name.Equals("Referer", StringComparison.OrdinalIgnoreCase))
                {
                    httpRequest.Headers.Add("Referer", value);
                }
                else
                {
                    Logging.Logger.Info($"Ignoring restricted header name {name} with value {value} from DynamicUrl.");
                }
            }
            else //Let's make sure all other headers are properly added
            {
                httpRequest.Headers.Add(name, dynamicUrl.Headers[name]);
            }
        }

        return httpRequest;
    }


    /// <summary>
    /// Form-encodes str as UTF-8; a null input returns null, which StringBuilder.Append treats as
    /// empty.
    /// </summary>
    private static string? UrlEncode(string str)
    {
        if (str == null)
            return null;
        return UrlEncode(str, Encoding.UTF8);
    }

    // See HttpUtility.UrlEncode method in Powertoys CmdRedir project.
    private static string? UrlEncode(string str, Encoding e)
    {
        if (str == null)
            return null;
        // The encoded bytes are all ASCII (characters IsSafe accepts, '+', '%' and hex digits), so
        // ASCII decoding loses nothing.
        return Encoding.ASCII.GetString(UrlEncodeToBytes(str, e));
    }

    // See HttpUtility.UrlEncode method in Powertoys CmdRedir project.
    private static byte[]? UrlEncodeToBytes(string str, Encoding e)
    {
        if (str == null)
        {
            return null;
        }

        byte[] bytes = e.GetBytes(str);
        // alwaysCreateReturnValue is false, so an input that needs no encoding comes back as the
        // same byte array.
        return UrlEncodeBytesToBytesInternal(bytes, 0, bytes.Length, false);
    }

    // See HttpUtility.UrlEncode method in Powertoys CmdRedir project.
    private static byte[] UrlEncodeBytesToBytesInternal(byte[] bytes, int offset, int count, bool alwaysCreateReturnValue)
    {
        // Each byte is tested as a char, so every byte of a multi-byte UTF-8 sequence is at or
        // above 128, is not accepted by IsSafe and gets percent-encoded; "é", two UTF-8 bytes,
        // becomes two %XY triples.
        int spaceCount = 0;
        int unsafeCount = 0;
        for (int i = 0; i < count; i++)
        {
            char ch = (char)bytes[offset + i];
            if (ch == ' ')
            {
                spaceCount++;
            }
            else if (!IsSafe(ch))
            {
                unsafeCount++;
            }
        }

        // Nothing needs encoding, so the input array is returned without copying.
        if (!alwaysCreateReturnValue && spaceCount == 0 && unsafeCount == 0)
        {
            return bytes;
        }

        // Only non-safe bytes other than space grow the output, each by two extra bytes for "%XY";
        // a space becomes a single '+', so the length stays count + unsafeCount * 2. For example "a b&c"
        // (5 bytes) has one space and one '&', giving 5 + 2 = 7 bytes: "a+b%26c".
        byte[] buffer = new byte[count + (unsafeCount * 2)];
        int outputIndex = 0;
        for (int j = 0; j < count; j++)
        {
            // Bytes that IsSafe accepts are copied, a space becomes '+', and every other byte is
            // written as '%' followed by its high nibble and then its low nibble as hex digits.
            byte b = bytes[offset + j];
            char ch2 = (char)b;
            if (IsSafe(ch2))
            {
                buffer[outputIndex++] = b;
            }
            else if (ch2 == ' ')
            {
                buffer[outputIndex++] = 0x2b;
            }
            else
            {
                buffer[outputIndex++] = 0x25;
                buffer[outputIndex++] = (byte)IntToHex((b >> 4) & 15);
                buffer[outputIndex++] = (byte)IntToHex(b & 15);
            }
        }

        return buffer;
    }

    /// <summary>
    /// Maps a nibble from 0 to 15 to a single hex digit character: a digit for 0–9 and a letter for
    /// 10–15.
    /// </summary>
    private static char IntToHex(int n)
    {
        if (n <= 9)
        {
            return (char)(n + 0x30);
        }

        return (char)((n - 10) + 0x61);
    }

    /// <summary>
    /// Characters that form encoding leaves as they are: ASCII letters and digits plus the eight
    /// marks ! ' ( ) * - . _; space is not in the set and the caller handles it separately.
    /// </summary>
    private static bool IsSafe(char ch)
    {
        if (((ch >= 'a') && (ch <= 'z')) || ((ch >= 'A') && (ch <= 'Z')) || ((ch >= '0') && (ch <= '9')))
        {
            return true;
        }


        switch (ch)
        {
            case '!':
            case '\'':
            case '(':
            case ')':
            case '*':
            case '-':
            case '.':
            case '_':
                return true;
        }
        return false;
    }

    #endregion

    #region Generic Download constants

    /// <summary>
    /// Element names, attribute names and Type values of the directory listing XML written by
    /// GetDirectoryContents; public, so readers of the listing can use the same names.
    /// </summary>
    public const string DirectoryContentsDirectoryNodeName = "Directory";
    public const string DirectoryContentsDirectoryPathAttributeName = "Path";
    public const string DirectoryContentsEntryNodeName = "Entry";
    public const string DirectoryContentsEntryNameNodeName = "Name";
    public const string DirectoryContentsEntryTypeNodeName = "Type";
    public const string DirectoryContentsEntryTypeDirectoryValue = "Directory";
    public const string DirectoryContentsEntryTypeFileValue = "File";
    public const string DirectoryContentsEntryExtensionNodeName = "Extension";
    public const string DirectoryContentsEntryUrlNodeName = "URL";
    public const string DirectoryContentsEntryLastWriteTimeNodeName = "LastWriteTime";
    public const string DirectoryContentsEntryLastWriteTimeUtcNodeName = "LastWriteTimeUtc";

    #endregion

    /// <summary>
    /// Set once under the lock by Dispose and never cleared; any later Dispose call returns at
    /// once.
    /// </summary>
    private bool IsDisposed { get; set; }

    /// <summary>
    /// Disposes and suppresses the finalizer, which would otherwise run the same cleanup again.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Dispose and the finalizer run this same body whatever the value of disposing. The owned
    /// fields are moved to locals and IsDisposed is set under the lock, so a running execution sees
    /// the downloader as disposed and a second call finds nothing to release; the actual closing
    /// happens outside the lock.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        Stream downloadStream;
        Stream resultStream;
        string downloadTempPath;
        lock (_lock)
        {
            if (IsDisposed)
            {
                return;
            }
            downloadStream = _downloadStream;
            _downloadStream = null;
            resultStream = _resultStream;
            _resultStream = null;
            downloadTempPath = _downloadTempPath;
            _downloadTempPath = null;
            IsDisposed = true;
        }

        DisposeDownloadStream(downloadStream, downloadTempPath);

        resultStream?.Dispose();

        DisposeSqlDownloader();
    }

    /// <summary>
    /// Closes the stream first, then deletes the temp file unless it was retained. Deletion is best
    /// effort: a missing file is skipped and a failure is only logged.
    /// </summary>
    private void DisposeDownloadStream(Stream? downloadStream, string? downloadTempPath)
    {
        if (downloadStream == null)
        {
            return;
        }

        downloadStream.Dispose();
        if (!_isTempFileRetained && !String.IsNullOrEmpty(downloadTempPath))
        {
            //Make best-effort attempt to destroy the temporary file.
            try
            {
                if (File.Exists(downloadTempPath))
                {
                    File.Delete(downloadTempPath);
                }
            }
            catch (Exception error)
            {
                Logging.Logger.Warn("Unable to delete temporary download file \"" + downloadTempPath + "\".", error);
            }
        }
    }

    /// <summary>
    /// Takes and clears the field before disposing, so a repeated call does nothing.
    /// </summary>
    private void DisposeSqlDownloader()
    {
        SqlDbDownloader downloader = _sqlDownloader;
        _sqlDownloader = null;
        if (downloader == null)
        {
            return;
        }
        downloader.Dispose();
    }
}
