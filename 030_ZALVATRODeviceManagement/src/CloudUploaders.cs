using System.IO.Compression;
using System.Net.Http.Headers;
using ContentManager.Util;

namespace ZALVATRO.DeviceManagement;

/// <summary>
/// Posts a file to a pre-signed upload URL as a multipart form: the signed fields first, the file last.
/// </summary>
internal abstract class CloudFormUploader
{
    private readonly HttpClient _httpClient;

    protected CloudFormUploader(HttpClient httpClient)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
    }

    /// <summary>
    /// The file is posted from memory: the request content is disposed with the request, and a
    /// retry posts it again.
    /// </summary>
    protected async Task PostForm(string url, IEnumerable<KeyValuePair<string, string>> fields, byte[] file, string fileName)
    {
        using var form = new MultipartFormDataContent();
        foreach (var field in fields)
        {
            form.Add(new StringContent(field.Value), field.Key);
        }
        var fileContent = new ByteArrayContent(file);
        fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        form.Add(fileContent, "file", fileName);

        using var response = await _httpClient.PostAsync(url, form).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            throw new BasicHttpResponseException(response.StatusCode, $"Upload to {url} failed ({response.StatusCode}): {content}");
        }
    }
}

/// <summary>
/// Uploads a screenshot to the URL of a screenshot request, or to its alternative URL when that fails.
/// </summary>
internal class CloudScreenshotUploader : CloudFormUploader
{
    public CloudScreenshotUploader(HttpClient httpClient) : base(httpClient)
    {
    }

    public async Task ExecuteAsync(ScreenshotMessage message, Stream screenshotStream, string fileName)
    {
        using var buffer = new MemoryStream();
        await screenshotStream.CopyToAsync(buffer).ConfigureAwait(false);
        byte[] screenshot = buffer.ToArray();
        try
        {
            await PostForm(message.UploadUrl, FormFields(message.UploadBody), screenshot, fileName).ConfigureAwait(false);
        }
        catch (Exception ex) when (message.AlternativeUrl != null && message.AlternativeBody != null)
        {
            Logging.Logger.Warn("Screenshot upload failed. Trying the alternative URL.", ex);
            await PostForm(message.AlternativeUrl, FormFields(message.AlternativeBody), screenshot, fileName).ConfigureAwait(false);
        }
    }

    private static IEnumerable<KeyValuePair<string, string>> FormFields(ScreenshotMessageBody body)
    {
        var fields = new Dictionary<string, string> { ["key"] = body.Key };
        switch (body)
        {
            case ScreenshotMessageBodyV1 v1:
                fields["AWSAccessKeyId"] = v1.AwsAccessKeyId;
                fields["policy"] = v1.Policy;
                fields["signature"] = v1.Signature;
                fields["x-amz-security-token"] = v1.SecurityToken;
                break;
            case ScreenshotMessageBodyV2 v2:
                fields["Policy"] = v2.Policy;
                fields["X-Amz-Algorithm"] = v2.Algorithm;
                fields["X-Amz-Credential"] = v2.Credential;
                fields["X-Amz-Date"] = v2.Date;
                fields["X-Amz-Security-Token"] = v2.SecurityToken;
                fields["X-Amz-Signature"] = v2.Signature;
                break;
        }
        return fields;
    }
}

/// <summary>
/// Zips the log files and uploads the zip to the URL of a log upload request.
/// </summary>
internal class CloudLogUploader : CloudFormUploader
{
    public CloudLogUploader(HttpClient httpClient) : base(httpClient)
    {
    }

    public async Task ExecuteAsync(LogMessage message, IEnumerable<string> filePaths)
    {
        using var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        {
            foreach (var path in filePaths)
            {
                // Log files may still be open for writing, so they are read with sharing allowed.
                using var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                using var entry = archive.CreateEntry(Path.GetFileName(path)).Open();
                await file.CopyToAsync(entry).ConfigureAwait(false);
            }
        }

        await PostForm(message.UploadUrl, message.UploadBody, zip.ToArray(), message.Destination ?? "PlayerLogs.zip").ConfigureAwait(false);
    }
}
