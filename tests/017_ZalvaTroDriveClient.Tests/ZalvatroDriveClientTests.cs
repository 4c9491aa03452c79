using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using ZalvaTro.DriveClient;

public class ZalvatroDriveClientTests : IDisposable
{
    readonly DriveServer _server = new DriveServer();
    readonly ZalvatroDriveClient _client;

    public ZalvatroDriveClientTests() => _client = new ZalvatroDriveClient(_server.Url, DriveServer.User, DriveServer.Password);
    public void Dispose() => _server.Dispose();

    class SyncProgress : List<int>, IProgress<int> { public void Report(int value) { lock (this) Add(value); } }

    Task<string> Upload(string fileName, byte[] data, string downloadUrl = null, IProgress<int> progress = null) =>
        _client.UploadFileAsync(new UploadRequest { FileName = fileName, InputStream = new MemoryStream(data), Title = "Title " + fileName,
            InstanceType = "cm", DownloadUrl = downloadUrl }, progress, CancellationToken.None);

    string UrlOf(string key) => _server.Url + "/appStore/downloadobject/" + key + "?drive=cust1";

    [Theory]
    [InlineData("wrong", "{\"cust1\":\"rw\"}", "Error while connecting to {0}/login. Response code: Unauthorized.")]
    [InlineData(DriveServer.Password, null, "User does not have upload access.")]
    public async Task TestConnection_BadPasswordOrNoDriveInJwt_Throws(string password, string drives, string message)
    {
        _server.Drives = drives;
        var client = new ZalvatroDriveClient(_server.Url + "/", DriveServer.User, password);
        var ex = await Assert.ThrowsAnyAsync<Exception>(() => client.TestConnection("cm", CancellationToken.None));
        Assert.Equal(string.Format(message, _server.Url), ex.Message);
    }

    [Fact]
    public async Task UploadFile_StoresContentAndMetadataAndReturnsDownloadUrl()
    {
        var states = new List<ZalvatroDriveClientState>();
        _client.StateChanged += (s, e) => states.Add(e.State);
        var progress = new SyncProgress();
        byte[] data = Encoding.UTF8.GetBytes(new string('x', 5000));
        string url = await Upload("media/Desert.jpg", data, progress: progress);
        Assert.Equal(UrlOf("Desert.jpg"), url);
        Assert.Equal(data, _server.Files["cust1/Desert.jpg"]);
        Assert.Equal("Title media/Desert.jpg", _server.LastForm["name"]);
        Assert.Equal("cust1", _server.LastForm["drive"]);
        Assert.Equal("admin", _server.LastForm["roles"]);
        Assert.False(_server.LastForm.ContainsKey("description"));
        Assert.Equal("Connecting,Executing", string.Join(",", states));
        Assert.Contains(100, progress);
    }

    [Fact]
    public async Task UploadFile_ReadsTheRolesFromAUrlSafeJwtPayload()
    {
        _server.Roles = "admin????";  // encodes with '/', which base64url writes as '_'
        await Upload("c.png", new byte[] { 1 });
        Assert.Equal("admin????", _server.LastForm["roles"]);
    }

    [Fact]
    public async Task UploadFile_ToOwnDownloadUrl_ReplacesTheStoredFile()
    {
        _server.Files["cust1/Talia/a.png"] = new byte[] { 1 };
        string url = await Upload("a.png", new byte[] { 2, 3 }, UrlOf("Talia/a.png"));
        Assert.Equal(UrlOf("Talia/a.png"), url);
        Assert.Equal("Talia/a.png", _server.LastForm["key"]);
        Assert.Equal(new byte[] { 2, 3 }, _server.Files["cust1/Talia/a.png"]);
        Assert.Single(_server.Files);
    }

    [Theory]
    [InlineData("Upload failed, storage size limit exceeded (available:530432, used:521371).", "Drive quota has been exceeded. Current usage: 521371 bytes of 530432.")]
    [InlineData("Upload failed, storage size limit exceeded (available: 530432:521371).", "Drive quota has been exceeded. Current usage: 521371 bytes of 530432.")]
    [InlineData("storage size limit exceeded", "Drive quota has been exceeded.")]
    [InlineData("disk on fire", "Response code: InternalServerError.")]
    public async Task UploadFile_ServerRefusal_GivesQuotaOrStatusMessage(string serverMessage, string expectedEnd)
    {
        _server.FailWith = HttpStatusCode.InternalServerError;
        _server.FailBody = serverMessage;
        var ex = await Assert.ThrowsAnyAsync<Exception>(() => Upload("b.png", new byte[] { 1 }));
        Assert.StartsWith("Error while uploading file to " + _server.Url + "/appStore/uploadobject?drive=cust1.", ex.Message);
        Assert.EndsWith(expectedEnd, ex.Message);
    }

    [Fact]
    public async Task DuplicateThenDelete_WithGivenAuthData_CopyOutlivesTheOriginal()
    {
        _server.Files["cust1/b.png"] = new byte[] { 2 };
        using (var auth = await _client.TestConnection("cm", CancellationToken.None))
        {
            await _client.DuplicateFileAsync(new DeleteOrDuplicateRequest { DownloadUrl = UrlOf("b.png"), AuthData = auth }, CancellationToken.None);
            await _client.DeleteFileAsync(new DeleteOrDuplicateRequest { DownloadUrl = UrlOf("b.png"), AuthData = auth }, CancellationToken.None);
        }
        Assert.Equal(new[] { "cust1/b.png_copy" }, _server.Files.Keys);
        Assert.Equal(new byte[] { 2 }, _server.Files["cust1/b.png_copy"]);
    }

    [Theory]
    [InlineData(true, "Error while deleting file at")]
    [InlineData(false, "Error while duplicating file at")]
    public async Task DeleteOrDuplicate_ServerError_ThrowsDriveClientExceptionWithUrl(bool delete, string messageStart)
    {
        var request = new DeleteOrDuplicateRequest { DownloadUrl = UrlOf("missing.png"), InstanceType = "cm" };
        var ex = await Assert.ThrowsAsync<ZalvatroDriveClientException>(() => delete
            ? _client.DeleteFileAsync(request, CancellationToken.None)
            : _client.DuplicateFileAsync(request, CancellationToken.None));
        Assert.Equal(request.DownloadUrl, ex.DownloadUrl);
        Assert.StartsWith(messageStart, ex.Message);
        Assert.Contains("Response code: NotFound", ex.Message);
    }

    [Fact]
    public async Task FetchQuotaReport_ReadsUsageAndItems()
    {
        _server.Files["cust1/a.png"] = new byte[100];
        _server.Files["cust1/b.png"] = new byte[23];
        _server.Files["other/c.png"] = new byte[7];
        var report = await _client.FetchQuotaReportAsync("cm", CancellationToken.None);
        Assert.Equal(123, report.BytesUsed);
        Assert.Equal(1000, report.MaxBytes);
        Assert.Equal(2, report.ItemsCount);
        Assert.Equal(new[] { "cust1/a.png:100", "cust1/b.png:23" }, report.Items.Select(i => i.ItemKey + ":" + i.ItemSize));
    }

    [Theory]
    [InlineData(ZalvatroDriveClientPermission.Upload, new[] { "cust1" })]
    [InlineData(ZalvatroDriveClientPermission.Quota, new[] { "cust1", "other" })]
    public async Task FetchDrives_ListsDrivesHavingThePermission(ZalvatroDriveClientPermission permission, string[] expected)
    {
        var drives = await _client.FetchDrivesAsync("cm", permission, CancellationToken.None);
        Assert.Equal(expected, drives);
    }

    [Theory]
    [InlineData(true, "Error while fetching quota data at {0}/appStore/getquota?drive=cust1. Response code: ServiceUnavailable.")]
    [InlineData(false, "Error while fetching user drive data at {0}/appStore/getmydrives. Response code: ServiceUnavailable.")]
    public async Task FetchQuotaOrDrives_ServerError_Throws(bool quota, string message)
    {
        _server.FailWith = HttpStatusCode.ServiceUnavailable;
        var ex = await Assert.ThrowsAnyAsync<Exception>(() => quota
            ? (Task)_client.FetchQuotaReportAsync("cm", CancellationToken.None)
            : _client.FetchDrivesAsync("cm", ZalvatroDriveClientPermission.Upload, CancellationToken.None));
        Assert.Equal(string.Format(message, _server.Url), ex.Message);
    }

    [Fact]
    public void ToHex_WritesTwoLowerCaseDigitsPerByte()
    {
        Assert.Equal("000fab7f", new byte[] { 0x00, 0x0f, 0xab, 0x7f }.ToHex());
        Assert.Equal("", new byte[0].ToHex());
    }
}
