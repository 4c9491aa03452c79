using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.PlayerStatus;
using ContentManager.UI.Preview;
using ContentManager.UI.Progressives;
using ContentManager.UI.PropertyControls;
using ContentManager.UI.ViewModels.Preview;
using Xunit;

namespace ContentManager.UI.Tests
{
    /// <summary>A preview back end whose previews never get initialized (as when the player cannot load the content).</summary>
    public class FailingPreviews : IPreviewControllerService, IPreviewController, IChromiumServices, IEdgeServices
    {
        public int Created { get; private set; }
        public IPreviewController Create(Signage.Playlists.PlaylistPlayerService playlistPlayerService) { Created++; return this; }
        public bool IsInitialized => false;
        public bool NeedsLabelsInitially => false;
        public void Initialize(object previewContainer, int previewControlPanelHeight, IPreviewStateController controllerState, Playlist playlist,
            ZalvaTro.Download.Context.PlayerContext context, string cloudDeviceId, Guid persistentVarsId) { }
        public string ServiceName => "Failing";
        public bool CanCreate => true;
        public bool SupportsContentPreview => true;
        public bool SupportsMemoryCache => false;
        public int MemoryCacheDocumentCount => 0;
        public void ClearMemoryCache() { }
        public bool SupportsDiskCache => false;
        public bool SupportsDiskCacheDocumentCount => false;
        public int DiskCacheDocumentCount => 0;
        public void ClearDiskCache() { }
        public bool SupportsErrorTracking => false;
        public int TrackedErrorCount => 0;
        public void ClearTrackedErrors() { }
        public decimal Zoom { get; set; }
        public bool IsActualSize { get; set; }
        public Task<IEnumerable<IPreviewControllerRegionPlayer>> RegionPlayers() => throw new NotSupportedException();
        public Task Advance(IPreviewControllerRegionPlayer controllerRegion, bool canWrap) => throw new NotSupportedException();
        public void UpdatePreviewPanel() { }
        public void SendBarcode(string barcode) { }
        public void Start() => throw new NotSupportedException();
        public event EventHandler<ContentManager.Util.FieldEventArgs<string>> ErrorReported { add { } remove { } }
        public ValueTask DisposeAsync() => default;
        public void Dispose() { }
        public bool HasStarted => false;
        public void SetIsDebugEnabled(bool isEnabled) { }
        public void Shutdown() { }
    }

    public class PreviewAndReportingTests
    {
        static IEnumerable<Control> All(Control control) => control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        [Fact]
        public void ClearCacheAndRestart_AfterAPreviewThatFailedToInitialize_StartsThePreviewAgain()
        {
            using var window = new MainWindow();
            var (player, _, _) = window.AddPlayerAndLibrary(scheduled: true);
            var previews = new FailingPreviews();
            var saved = PreviewControllerServiceHost.Current;
            PreviewControllerServiceHost.Current = previews;
            string message = null;
            try
            {
                // As the main window's Network > Clear Cache and Preview, twice.
                using var preview = new PlayerPreviewControl { ChromiumServices = previews, EdgeServices = previews };
                window.Owner.Controls.Add(preview);
                using (MainWindow.Answer<Form>(f => { message = f.Text; f.Close(); }))
                {
                    Assert.True(preview.ClearCacheAndRestartPreview(player, (ContentManager.Services.IDataProviderHelper)window.Data));
                    Assert.True(preview.ClearCacheAndRestartPreview(player, (ContentManager.Services.IDataProviderHelper)window.Data));
                }
                Assert.Null(message);
                Assert.Equal(2, previews.Created);
                Assert.False(preview.IsPreviewing);
            }
            finally
            {
                PreviewControllerServiceHost.Current = saved;
            }
        }

        [Fact]
        public void SlotTopperRuleMovedOrSelectedAfterADelete_KeepsTheEditsMadeToIt()
        {
            using var dialog = new SlotTopperRulesDialog((IDataLookupHelper)null) { ScheduledFormatTemplate = new ScheduledFormatTemplate() };
            dialog.SlotTopperRules = new Rule[] { new SlotTopperRule { Levels = "1" }, new SlotTopperRule { Levels = "2" }, new SlotTopperRule { Levels = "3" } };
            dialog.Show();
            var list = (ListBox)dialog.Controls.Find("ruleListBox", true).Single();
            var levels = All(dialog.Controls.Find("slotTopperRuleControl", true).Single()).OfType<TextBox>().First();
            void Click(string button) => ((Button)dialog.Controls.Find(button, true).Single()).PerformClick();
            string[] Levels() => dialog.SlotTopperRules.Cast<SlotTopperRule>().Select(r => r.Levels).ToArray();

            list.SelectedIndex = 1;
            Click("upButton");
            levels.Text = "2 up";
            Assert.Equal(new[] { "2 up", "1", "3" }, Levels());

            Click("downButton");
            levels.Text = "2 down";
            Assert.Equal(new[] { "1", "2 down", "3" }, Levels());

            list.SelectedIndex = 2;
            Click("deleteRuleButton");
            levels.Text = "2 kept";
            Assert.Equal(new[] { "1", "2 kept" }, Levels());
        }

        [Fact]
        public void UrlControlThatMayBeEmpty_StaysOptionalForContentThatIsNotDefault()
        {
            // As the sign app properties dialog sets up its address.
            using var control = new UrlBasedPropertiesControl { CanBeEmpty = true };
            control.IsDefaultContent = false;

            Assert.True(control.IsValid);
            Assert.True(control.CanBeEmpty);
        }

        [Fact]
        public void PlayLogExportedToCsv_HasEachValueUnderItsHeading()
        {
            var log = Path.GetTempFileName();
            File.WriteAllText(log, "<PlayLogItem><TransactionId>7</TransactionId><ContentId>c1</ContentId><ContentName>logo</ContentName>" +
                "<When>2026-01-01T10:00:00Z</When><TemplateId>t1</TemplateId><RegionId>r1</RegionId><Action>Begin</Action><SignStatus>OK</SignStatus></PlayLogItem>");
            // As the Retrieve Logs dialog's worker merges the fetched play logs.
            var args = new object[] { new List<string> { log }, true, new BackgroundWorker { WorkerReportsProgress = true }, null };
            typeof(RetrieveLogsDialog).GetMethod("ConcatenateFiles", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, args);

            var lines = File.ReadAllLines((string)args[3]);
            File.Delete(log);
            File.Delete((string)args[3]);
            var row = lines[0].Split(',').Zip(lines[1].Split(','), (heading, value) => heading + "=" + value).ToArray();
            Assert.Equal(9, row.Length);
            Assert.Contains("\"Content Name\"=\"logo\"", row);
            Assert.Contains("\"Sign Status\"=\"OK\"", row);
        }
    }
}
