using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ContentManager.DataModel;
using ContentManager.UI.Wpf.Contents;
using Xunit;

namespace ContentManager.UI.Wpf.Tests
{
    /// <summary>
    /// The content feed export: the rows of each feed, under the player, template, region and content they play in,
    /// written to one CSV file whose columns are every field any feed has.
    /// </summary>
    public class ContentFeedExportTests : IDisposable
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), "feed-export-" + Guid.NewGuid().ToString("N") + ".csv");

        public void Dispose()
        {
            if (File.Exists(_file))
                File.Delete(_file);
        }

        /// <summary>A feed "content" in region "Main" of layout "Layout" on player "player", already retrieved.</summary>
        private static FeedContext Feed(string player, string content, params Event[] rows) =>
            Feed(player, new EventListContent { Name = content }, rows);

        private static FeedContext Feed(string player, EventListContent content, params Event[] rows)
        {
            var channel = new Channel { Name = player };
            var layout = new ScheduledFormatTemplate { Content = new FormatTemplate { Name = "Layout" } };
            var region = new ScheduledFormatTemplateRegion { Content = new FormatTemplateRegion { Name = "Main" } };
            layout.AddChildLevel(region, 0);
            var feed = new ScheduledContent { Content = content };
            region.AddChildLevel(feed, 0);
            return new FeedContext(channel, feed, null) { Items = rows };
        }

        private static Event Row(params string[] nameValues)
        {
            var row = new Event();
            for (int i = 0; i < nameValues.Length; i += 2)
                row.AddValue(nameValues[i], nameValues[i + 1]);
            return row;
        }

        /// <summary>Exports the feeds and reads the file back: one name-to-value map a row, keyed by the header
        /// (the columns come in the order of the first row's fields, so rows are compared by name).</summary>
        private List<Dictionary<string, string>> Export(out string[] header, params FeedContext[] feeds)
        {
            var exporter = new ContentFeedExporter(feeds, _file);
            bool complete = false;
            exporter.Complete += (s, e) => complete = true;
            exporter.Start();
            Assert.True(complete);

            string[][] cells = File.ReadAllLines(_file)
                .Select(line => line.Split(',').Select(cell => cell.Trim('"')).ToArray())
                .ToArray();
            var names = cells[0];
            Assert.All(cells, row => Assert.Equal(names.Length, row.Length));
            header = names;
            return cells.Skip(1)
                .Select(row => names.Zip(row, (name, value) => (name, value)).ToDictionary(c => c.name, c => c.value))
                .ToList();
        }

        private static Dictionary<string, string> Expected(params string[] nameValues)
        {
            var row = new Dictionary<string, string>();
            for (int i = 0; i < nameValues.Length; i += 2)
                row[nameValues[i]] = nameValues[i + 1];
            return row;
        }

        [Fact]
        public void Export_WritesEveryFeedsRowsUnderItsPlaceWithTheUnionOfTheirFields()
        {
            var rows = Export(out var header,
                Feed("Lobby", "Menu", Row("Name", "Tea", "Price", "2"), Row("Name", "Cake", "Price", "3")),
                Feed("Bar", "Stock", Row("Name", "Ale", "Stock", "12")));

            Assert.Equal(new[] { "Content", "Name", "Player", "Price", "Region", "Stock", "Template" }, header.OrderBy(n => n));
            Assert.Equal(new[]
            {
                Expected("Player", "Lobby", "Template", "Layout", "Region", "Main", "Content", "Menu", "Name", "Tea", "Price", "2", "Stock", ""),
                Expected("Player", "Lobby", "Template", "Layout", "Region", "Main", "Content", "Menu", "Name", "Cake", "Price", "3", "Stock", ""),
                Expected("Player", "Bar", "Template", "Layout", "Region", "Main", "Content", "Stock", "Name", "Ale", "Price", "", "Stock", "12"),
            }, rows);
        }

        [Fact]
        public void Export_RenamesAStandardColumnAFeedAlsoHasAsAField()
        {
            var rows = Export(out var header, Feed("Lobby", "Menu", Row("Player", "Ann", "Region", "North")));

            Assert.Equal(new[] { "Content", "Player", "Region", "Template", "_Player", "_Region" }, header.OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal(Expected("_Player", "Lobby", "Template", "Layout", "_Region", "Main", "Content", "Menu", "Player", "Ann", "Region", "North"),
                         Assert.Single(rows));
        }

        [Fact]
        public void Export_RunsOnceWhenAFeedItWaitsForReportsItsDataTwice()
        {
            // Not yet retrieved, so the exporter retrieves it; the view retrieves it too.
            var feed = Feed("Lobby", new ControlPanelContent { Name = "Panel" });
            feed.Items = null;
            var exporter = new ContentFeedExporter(new[] { feed }, _file);
            int complete = 0;
            exporter.Complete += (s, e) => Interlocked.Increment(ref complete);
            using var answered = new CountdownEvent(2);
            feed.Assets.DataUpdated += (s, e) => answered.Signal();

            exporter.Start();
            feed.Assets.RetrieveAsync(null, null);

            Assert.True(answered.Wait(10000));
            Assert.Equal(1, complete);
        }

        [Fact]
        public void Export_WritesNothingWhenTheListenerCancelsAfterRetrieval()
        {
            var exporter = new ContentFeedExporter(new[] { Feed("Lobby", "Menu", Row("Name", "Tea")) }, _file);
            bool cancelled = false, complete = false;
            exporter.RetrievalComplete += (s, e) => e.ContinueOperation = false;
            exporter.Cancel += (s, e) => cancelled = true;
            exporter.Complete += (s, e) => complete = true;

            exporter.Start();

            Assert.True(cancelled);
            Assert.False(complete);
            Assert.False(File.Exists(_file));
        }

        [Fact]
        public void Export_WritesNothingWhenStoppedWhileGatheringData()
        {
            // Not yet retrieved, so the exporter waits for it; the dialog is cancelled while it says it is gathering.
            var feed = Feed("Lobby", new ControlPanelContent { Name = "Panel" });
            feed.Items = null;
            var exporter = new ContentFeedExporter(new[] { feed }, _file);
            bool complete = false;
            exporter.Complete += (s, e) => complete = true;
            exporter.GatheringData += (s, e) => exporter.Stop();
            using var answered = new ManualResetEventSlim();
            feed.Assets.DataUpdated += (s, e) => answered.Set();

            exporter.Start();

            Assert.True(answered.Wait(10000));
            Assert.False(complete);
            Assert.False(File.Exists(_file));
        }
    }
}
