/*
 * Supplies configuration values to two preview controllers through provider classes nested in the
 * main form. The HSP provider's properties are expression-bodied, so the cache path, data
 * directory, cloud URL and whitelisted hosts are re-read on every access. The CP.Web provider
 * reads the web player URL, client, access token and company id from a data helper on each access.
 * Its HttpClient, however, is built only once, in the constructor, from whatever web player URL is
 * configured at that moment.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Wpf;
using ContentManager.Util;
using ZALVATRO.ContentManagerShared.Export;
using ZALVATRO.UtilWebApiClient;
using ZALVATRO.WpfPlayerPreview;
using ZALVATRO.WpfPlayerPreview.Hsp;
using ZalvaTro.Download;
using IOPath = System.IO.Path;

namespace ContentManager.UI
{
    /// <summary>
    /// The main form for the application
    /// </summary>
    public partial class MainForm : Form, IDialogParent
    {
        /// <summary>
        /// Private delegate with the (sender, ConflictsDetectedEventArgs) event-handler signature.
        /// </summary>
        private delegate void ConflictsDetectedCallback(object sender, ConflictsDetectedEventArgs e);
        private delegate void DirectoryNeededCallback(object sender, DirectoryNeededEventArgs e);

            /// <summary>
        /// Provides service data required by the HSP preview controller.
        /// </summary>
        private class HspPreviewControllerServiceProvider : IHspPreviewControllerProvider
        {
            /// <inheritdoc />
            public string CxbCacheDir => IOPath.Combine(Wpf.UiUtil.CachePath, "CXB");

            /// <inheritdoc />
            public string HspDataDir => MainForm.HspPreviewPlayerDataDir;

            /// <inheritdoc />
            public string CloudBaseUrl => Utilities.UiUtil.GetZalvatroCloudUrl();

            /// <inheritdoc />
            public IEnumerable<string> CloudHosts => CloudServerWhitelist.Entries;
        }

        /// <summary>
        /// Provides service data required by the CP.Web preview controller.
        /// </summary>
        private class CpWebPreviewControllerServiceProvider : ICpWebPreviewControllerProvider
        {
            /// <summary>
            /// Backing source for settings, client and token; CpWebUrl, Client, AccessToken and
            /// CloudCompanyId go through it on every read, so later setting changes show up there.
            /// </summary>
            private readonly IDataProviderHelper _dataHelper;

            /// <summary>
            /// Initializes a new instance of the <see cref="CpWebPreviewControllerServiceProvider"/> class.
            /// </summary>
            /// <param name="dataHelper">The data helper.</param>
            /// <param name="clientFactory">The HTTP client factory.</param>
            internal CpWebPreviewControllerServiceProvider(
                IDataProviderHelper dataHelper,
                IHttpClientFactory clientFactory)
            {
                // This check must run before the next line, because reading CpWebUrl dereferences
                // _dataHelper and would otherwise throw a NullReferenceException instead.
                this._dataHelper = dataHelper ?? throw new ArgumentNullException("dataHelper");

                // A null URL (including when Settings is null) or a whitespace-only URL becomes an
                // empty string for the factory; any other value passes unchanged.
                var cpWebUrl = string.IsNullOrWhiteSpace(this.CpWebUrl) ? string.Empty : this.CpWebUrl;
                // Created once with a 10-second timeout, so later changes to WebPlayerUrl do not
                // reach this client.
                this.HttpClient = clientFactory.GetHttpClient(cpWebUrl, null, TimeSpan.FromSeconds(10), true);
            }

            /// <inheritdoc />
            public string PreviewDir => IOPath.Combine(Paths.ContentManagerPreviewPath, "CPWEB");

            /// <inheritdoc />
            public string CloudBaseUrl => Utilities.UiUtil.GetZalvatroCloudUrl();

            /// <inheritdoc />
            public string CpWebUrl => this._dataHelper.Settings?.WebPlayerUrl;

            /// <inheritdoc />
            public string Client => this._dataHelper.GetClient();

            /// <inheritdoc />
            public HttpClient HttpClient { get; }

            /// <inheritdoc />
            public IEnumerable<string> CloudHosts => CloudServerWhitelist.Entries;

            /// <inheritdoc />
            public string AccessToken => _dataHelper.AccessTokenContainer?.AccessToken;

            /// <inheritdoc />
            public string CloudCompanyId => this._dataHelper.Settings?.ZalvatroCloudCompanyId.ToString();
        }
    }
}
