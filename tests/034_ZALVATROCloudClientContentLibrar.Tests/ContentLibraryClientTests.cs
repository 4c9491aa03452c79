using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CloudApi;
using ContentManager.Util;
using Xunit;
using ZalvaTro.Base;
using ZALVATRO.UtilWebApiClient;

namespace ZALVATRO.CloudClient.ContentLibrary.Tests
{
    public class ContentLibraryClientTests : IDisposable
    {
        private const string ClientId = "content-manager";
        private const string RedirectUri = "http://127.0.0.1/signed-in";
        private const string Verifier = "a-pkce-code-verifier-of-enough-length-0123456789";
        private static readonly Guid CompanyId = Guid.NewGuid();
        private readonly CloudApiServer _server = new CloudApiServer();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public ContentLibraryClientTests()
        {
            CloudClientFactory.RegisterHttpClientFactory(new HttpClientFactory());
            _server.Start();
            // the storage client sends its parts to the stand-in, not to the real service
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", _server.BaseUrl);
            Directory.CreateDirectory(_folder);
        }

        public void Dispose() { _server.Stop(); Directory.Delete(_folder, true); }

        private class TokenContainer : IAccessTokenContainer { public string? AccessToken { get; set; } }

        private class Percentages : IProgress<int>
        {
            public readonly List<int> Values = new List<int>();
            public void Report(int value) { lock (Values) Values.Add(value); }
        }

        private async Task<TokenContainer> SignInAsync()
        {
            string code = _server.SignIn(CompanyId, "author@example.com", ClientId, RedirectUri, CloudApiServer.CodeChallengeOf(Verifier));
            var tokens = await CloudClientFactory.CreateAuthenticationClient(_server.BaseUrl)
                .GetTokensForAuthCodeAsync(code, RedirectUri, ClientId, Verifier, "openid", CancellationToken.None);
            return new TokenContainer { AccessToken = tokens.AccessToken };
        }

        private async Task<IContentLibraryClient> ClientAsync() =>
            ContentLibraryClientFactory.CreateContentLibraryClient(_server.BaseUrl, await SignInAsync(), CompanyId);

        private string WriteFile(string name, int length)
        {
            var data = new byte[length];
            new Random(length).NextBytes(data);
            string path = Path.Combine(_folder, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        private static Task<ItemsResponse> ListAsync(IContentLibraryClient client, string folderId, bool ascending = true) =>
            client.GetItemsAsync(new ItemsRequest { ParentFolderId = folderId, StartIndex = 0, PageSize = 50, SortFieldName = ItemResponse.FieldName, SortAscending = ascending }, CancellationToken.None);

        private async Task<byte[]> DownloadAsync(string url)
        {
            using (var http = new HttpClient())
            {
                http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", (await SignInAsync()).AccessToken);
                return await http.GetByteArrayAsync(url);
            }
        }

        [Fact]
        public async Task UploadFile_InAFolder_IsListedThereAndDownloadsAsSent()
        {
            var client = await ClientAsync();
            string folderId = _server.AddLibraryItem(CompanyId, "folder", "Media");
            var folders = await client.GetFoldersAsync(CancellationToken.None);
            Assert.Equal(folders.Folders.Single(f => f.IsRoot).FolderId, folders.Folders.Single(f => f.Name == "Media").ParentFolderId);

            // two storage parts: 5 MB and the rest
            string path = WriteFile("clip.mp4", 6 * 1024 * 1024 + 17);
            var progress = new Percentages();
            var uploaded = await client.UploadFileAsync(new UploadRequest(path, "A clip", folderId), progress, CancellationToken.None);

            Assert.Equal(File.ReadAllBytes(path), await DownloadAsync(uploaded.Url!));
            Assert.Equal(100, progress.Values.Max());
            Assert.True(client.TryParseDownloadUrl(uploaded.Url!, out var metadata));
            Assert.Equal(ItemType.DriveItem, metadata.ItemType);
            Assert.Equal(uploaded.ObjectId, metadata.ItemId);
            Assert.Equal(folderId, (await client.GetObjectAsync(metadata, CancellationToken.None)).ParentFolderId);

            var item = (await ListAsync(client, folderId)).Items.Single();
            Assert.Equal(("clip.mp4", ItemType.DriveItem, ItemSubType.Video), (item.Name, item.ItemType, item.ItemSubType));
        }

        [Fact]
        public async Task ReplaceFile_KeepsTheObjectAndSwapsItsData_AndNeedsTheOriginalId()
        {
            var client = await ClientAsync();
            var first = await client.UploadFileAsync(new UploadRequest(WriteFile("a.png", 1000), null, null), new Percentages(), CancellationToken.None);
            string second = WriteFile("b.png", 2000);

            await Assert.ThrowsAsync<ArgumentException>(() => client.ReplaceFileAsync(new UploadRequest(second, null, null), new Percentages(), CancellationToken.None));
            var replaced = await client.ReplaceFileAsync(new UploadRequest(second, null, null) { OriginalObjectId = first.ObjectId }, new Percentages(), CancellationToken.None);

            Assert.Equal(first.Url, replaced.Url);
            Assert.Equal(File.ReadAllBytes(second), await DownloadAsync(replaced.Url!));
        }

        [Fact]
        public async Task UploadFile_WhenTheDataCannotBeSent_RemovesTheRegisteredObject()
        {
            var client = await ClientAsync();
            string folderId = _server.AddLibraryItem(CompanyId, "folder", "Empty");

            await Assert.ThrowsAsync<FileNotFoundException>(() =>
                client.UploadFileAsync(new UploadRequest(Path.Combine(_folder, "missing.jpg"), null, folderId), new Percentages(), CancellationToken.None));

            // the removal is not awaited by the upload
            for (int i = 0; i < 50 && (await ListAsync(client, folderId)).TotalCount > 0; i++)
                await Task.Delay(100);
            Assert.Equal(0, (await ListAsync(client, folderId)).TotalCount);
        }

        [Fact]
        public async Task Requests_WithABadToken_OrForAMissingItem_AreRefused()
        {
            var client = await ClientAsync();
            var drive = await client.GetDriveAsync(CancellationToken.None);

            var missing = await Assert.ThrowsAsync<BasicHttpResponseException>(() => client.GetObjectAsync(
                new ItemMetadata { DriveId = drive.DriveId, ItemId = Guid.NewGuid().ToString() }, CancellationToken.None));
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);

            var stranger = ContentLibraryClientFactory.CreateContentLibraryClient(_server.BaseUrl, new TokenContainer { AccessToken = "not-a-token" }, CompanyId);
            var refused = await Assert.ThrowsAsync<BasicHttpResponseException>(() => stranger.GetFoldersAsync(CancellationToken.None));
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
        }

        [Fact]
        public async Task Listing_SortsAndFilters_AndItsTableAndPlaylistLinksLeadBackToTheirFolder()
        {
            var client = await ClientAsync();
            string folderId = _server.AddLibraryItem(CompanyId, "folder", "Data");
            string tableId = _server.AddLibraryItem(CompanyId, "table", "Prices", folderId);
            _server.AddLibraryItem(CompanyId, "playlist", "Lobby", folderId);
            _server.AddLibraryItem(CompanyId, "folder", "Archive", folderId);

            var listing = await ListAsync(client, folderId, ascending: false);
            Assert.Equal(new[] { "Prices", "Lobby", "Archive" }, listing.Items.Select(i => i.Name));
            var folders = await client.GetItemsAsync(new ItemsRequest { ParentFolderId = folderId, ItemTypes = new List<ItemType> { ItemType.Folder } }, CancellationToken.None);
            Assert.Equal("Archive", folders.Items.Single().Name);

            string prefix = _server.BaseUrl.TrimEnd('/') + listing.Links.Library.Path;
            Assert.True(client.TryParseDownloadUrl(prefix + listing.Items[0].Links.Csv.Path, out var table));
            Assert.Equal((ItemType.Table, tableId, (TableFormat?)TableFormat.Csv), (table.ItemType, table.ItemId, table.TableFormat));
            Assert.Equal(folderId, (await client.GetTableAsync(table.ItemId!, CancellationToken.None)).ParentFolderId);
            Assert.True(client.TryParseDownloadUrl(prefix + listing.Items[1].Links.Json.Path, out var playlist));
            Assert.Equal(ItemType.Playlist, playlist.ItemType);
            Assert.Equal(folderId, (await client.GetPlaylistAsync(playlist.ItemId!, CancellationToken.None)).ParentFolderId);
        }

        [Theory]
        [InlineData("library/v1/company/{c}/drives/{d}/objects/{i}/download", true)]
        [InlineData("library/v1/company/{c}/tables/{i}/rss", true)]
        [InlineData("library/v1/company/{c}/tables/{i}/xml", false)]
        [InlineData("library/v2/company/{c}/tables/{i}/csv", false)]
        [InlineData("library/v1/company/{other}/playlist/{i}/json", false)]
        [InlineData("library/v1/company/{c}/folders/{i}/json", false)]
        [InlineData("http://elsewhere.invalid/library/v1/company/{c}/tables/{i}/csv", false)]
        public void TryParseDownloadUrl_AcceptsOnlyThisCompanysLibraryLinks(string link, bool valid)
        {
            const string baseUrl = "http://127.0.0.1:1/";
            var client = ContentLibraryClientFactory.CreateContentLibraryClient(baseUrl, new TokenContainer(), CompanyId);
            string url = link.Replace("{c}", CompanyId.ToString()).Replace("{other}", Guid.NewGuid().ToString())
                .Replace("{d}", Guid.NewGuid().ToString()).Replace("{i}", Guid.NewGuid().ToString());
            Assert.Equal(valid, client.TryParseDownloadUrl(url.StartsWith("http") ? url : baseUrl + url, out _));
        }

        [Fact]
        public async Task DeleteMultiple_RemovesAFolderWithItsContents()
        {
            var client = await ClientAsync();
            string folderId = _server.AddLibraryItem(CompanyId, "folder", "Old");
            var uploaded = await client.UploadFileAsync(new UploadRequest(WriteFile("old.pdf", 10), null, folderId), new Percentages(), CancellationToken.None);
            string rootId = (await client.GetFoldersAsync(CancellationToken.None)).Folders.Single(f => f.IsRoot).FolderId;

            await client.DeleteMultipleAsync(new DeleteMultipleRequest { FolderIds = new List<string> { folderId } }, CancellationToken.None);

            Assert.Empty((await ListAsync(client, rootId)).Items);
            Assert.True(client.TryParseDownloadUrl(uploaded.Url!, out var metadata));
            await Assert.ThrowsAsync<BasicHttpResponseException>(() => client.GetObjectAsync(metadata, CancellationToken.None));
        }

        [Fact]
        public async Task UploadApp_StoresThePackage_AndACancelledUploadRegistersNothing()
        {
            var apps = ContentLibraryClientFactory.CreateAppClient(_server.BaseUrl, await SignInAsync(), CompanyId);
            string package = WriteFile("app.zip", 4096);
            Guid appId = Guid.NewGuid();

            await apps.UploadAppAsync(package, appId, null, "1.0", new Percentages(), CancellationToken.None);
            await apps.UploadAppAsync(package, appId, null, "2.0", new Percentages(), new CancellationToken(true));

            Assert.Equal(File.ReadAllBytes(package), _server.AppPackage(CompanyId, appId, "1.0"));
            Assert.Null(_server.AppPackage(CompanyId, appId, "2.0"));
        }
    }
}
