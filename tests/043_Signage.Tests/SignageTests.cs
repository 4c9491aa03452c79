using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Xsl;
using ContentManager.DataModel;
using Signage.Assets;
using Signage.Contents;
using Signage.ContentSets;
using Signage.Playlists;
using Xunit;
using ZalvaTro.Contracts.Contents;
using ZalvaTro.Contracts.PlayerViews;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Parsers;

namespace Signage.Tests
{
    /// <summary>
    /// A host player for content players; marshalled calls are queued while InvokeRequired is set.
    /// </summary>
    internal class TestHost : IPlayer, IPlayerSynchronizer
    {
        public readonly Queue<Action> Queued = new Queue<Action>();
        public bool InvokeRequired { get; set; }
        public bool CanInvoke => true;
        public IPlayerContext Context { get; } = new BasicContext();
        public bool IsDisposed => false;
        public PlaylistPlayer PlaylistPlayer => null;
        public IScheduledAny ScheduledItem => null;
        public void BeginInvoke(Delegate method) => BeginInvoke(method, new object[0]);
        public void BeginInvoke(Delegate method, params object[] args)
        {
            lock (Queued) { Queued.Enqueue(() => method.DynamicInvoke(args)); }
        }
    }

    internal static class Cultures
    {
        /// <summary>Runs the test under de-DE (decimal comma, semicolon list separator), then puts the culture back.</summary>
        public static void German(Action test)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try { test(); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }
    }

    public class PlaylistSequencingTests
    {
        private static ScheduledContent Item(string name, bool scheduled) => new ScheduledContent
        {
            Name = name,
            Content = new TextContent { Name = name },
            Recurrences = scheduled ? new[] { new Recurrence() } : new Recurrence[0]
        };

        private static ContentSequencer<ScheduledContent> Sequencer(params ScheduledContent[] items)
        {
            var sequencer = new ContentSequencer<ScheduledContent>(new BasicContext(), new ConditionEvaluator(null));
            sequencer.SetContents(items, false);
            return sequencer;
        }

        [Fact]
        public void Advance_PlaysOnlyScheduledItemsInOrderAndWraps()
        {
            ScheduledContent a = Item("A", true), b = Item("B", false), c = Item("C", true);
            var sequencer = Sequencer(a, b, c);

            var played = new List<string>();
            for (int i = 0; i < 3; i++)
            {
                sequencer.Advance();
                played.Add(sequencer.Current.Name);
            }

            Assert.Equal(new[] { "A", "C", "A" }, played);
        }

        [Fact]
        public void Seek_UnscheduledItem_LandsOnEarlierCandidate_UnlessScheduleIsIgnored()
        {
            ScheduledContent a = Item("A", true), b = Item("B", false), c = Item("C", true);
            var sequencer = Sequencer(a, b, c);
            sequencer.Restart();
            sequencer.Seek(b);
            Assert.Same(a, sequencer.Current);

            sequencer.UseSchedule = false;
            sequencer.Restart();
            sequencer.Seek(b);
            Assert.Same(b, sequencer.Current);
        }

        [Theory]
        [InlineData(true, false, ContentSequencerIteratorReason.Completed, 3)]
        [InlineData(false, false, ContentSequencerIteratorReason.WrapNotAllowed, 0)]
        [InlineData(true, true, ContentSequencerIteratorReason.CallbackStopped, 1)]
        public void IterateCandidates_FromLastItem(bool canWrap, bool stopAtFirst, ContentSequencerIteratorReason expected, int visits)
        {
            var sequencer = Sequencer(Item("A", true), Item("B", true), Item("C", true));
            sequencer.Advance();
            sequencer.Advance();
            sequencer.Advance();   // at C

            var visited = new List<string>();
            var result = sequencer.IterateCandidates(true, canWrap, candidate =>
            {
                visited.Add(candidate?.Name);
                return !stopAtFirst;
            });

            Assert.Equal(expected, result.Reason);
            Assert.Equal(visits, visited.Count);
            if (stopAtFirst) Assert.Equal("A", result.Candidate.Name);
        }

        [Fact]
        public void IterateCandidates_BackwardWithNoCurrent_VisitsEveryCandidate()
        {
            var sequencer = Sequencer(Item("A", true), Item("B", true), Item("C", true));

            var visited = new List<string>();
            var result = sequencer.IterateCandidates(false, false, candidate =>
            {
                visited.Add(candidate.Name);
                return true;
            });

            Assert.Equal(ContentSequencerIteratorReason.Completed, result.Reason);
            Assert.Equal(new[] { "C", "B", "A" }, visited);
        }

        [Fact]
        public void IterateCandidates_NothingScheduled_OrNoCallback()
        {
            var sequencer = Sequencer(Item("A", false));
            Assert.Equal(ContentSequencerIteratorReason.NoCandidates, sequencer.IterateCandidates(true, true, _ => true).Reason);
            Assert.Throws<ArgumentNullException>(() => sequencer.IterateCandidates(true, true, null));
        }
    }

    public class StartOperationTests
    {
        private static ContentPlayer Player(TestHost host) =>
            new ContentPlayer(new TextContent { Name = "Text" }, new InitialState(host, null, false, host.Context));

        [Fact]
        public void Operation_IsReadyWhenTheLastListenerIsReady()
        {
            using var operation = new StartOperation(Player(new TestHost()));
            var first = operation.WaitForListener(TimeSpan.FromMinutes(1));
            var second = operation.WaitForListener(TimeSpan.FromMinutes(1));
            int completed = 0;
            operation.BeginWaitingForListeners(_ => completed++);
            Assert.Equal(StartOperationState.WaitingForListeners, operation.State);

            operation.ListenerReady(first);
            Assert.Equal(StartOperationState.WaitingForListeners, operation.State);
            operation.ListenerReady(second);

            Assert.Equal(StartOperationState.Ready, operation.State);
            Assert.Equal(1, completed);
        }

        [Fact]
        public void Operation_ExpiresWhenAListenerNeverAnswers()
        {
            using var operation = new StartOperation(Player(new TestHost()));
            operation.WaitForListener(TimeSpan.FromMilliseconds(50));
            using var done = new ManualResetEventSlim();
            operation.BeginWaitingForListeners(_ => done.Set());

            Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(StartOperationState.Expired, operation.State);
        }

        [Fact]
        public void Operation_RejectsBadTokensAndSecondBegin()
        {
            using var operation = new StartOperation(Player(new TestHost()));
            Assert.Throws<ArgumentNullException>(() => operation.ListenerReady(null));
            Assert.Throws<ArgumentException>(() => operation.ListenerReady("token"));
            operation.BeginWaitingForListeners(_ => { });
            Assert.Equal(StartOperationState.Ready, operation.State);
            Assert.Throws<InvalidOperationException>(() => operation.BeginWaitingForListeners(_ => { }));
        }

        [Theory]
        [InlineData(false, 1)]
        [InlineData(true, 0)]
        public void Waiter_RaisesExpiredOnTheSynchronizerThread_UnlessDisposedMeanwhile(bool disposeFirst, int expectedExpired)
        {
            var host = new TestHost { InvokeRequired = true };
            var waiter = new StartWaiter(TimeSpan.FromMilliseconds(20), host);
            int expired = 0;
            waiter.Expired += (_, _) => expired++;
            waiter.Start();

            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < deadline && host.Queued.Count == 0) Thread.Sleep(10);
            Assert.Equal(0, expired);

            host.InvokeRequired = false;
            if (disposeFirst) waiter.Dispose();
            host.Queued.Dequeue()();
            Assert.Equal(expectedExpired, expired);
        }

        [Fact]
        public void Waiter_WithoutTimeout_WaitsIndefinitely()
        {
            Assert.True(new StartWaiter(TimeSpan.Zero, new TestHost()).WaitIndefinitely);
            Assert.Throws<ArgumentNullException>(() => new StartWaiter(TimeSpan.FromSeconds(1), null));
        }
    }

    public class SyndicatedFeedTests
    {
        private const string Rss = "<rss version=\"2.0\"><channel><title>News</title><item><title>One</title></item><item><title> Two </title></item></channel></rss>";
        private const string Atom = "<feed xmlns=\"http://www.w3.org/2005/Atom\"><title>News</title><entry><title>One</title></entry><entry><title>Two</title></entry></feed>";
        private const string Rdf = "<rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\" xmlns=\"http://purl.org/rss/1.0/\"><channel><title>News</title></channel><item><title>One</title></item><item><title>Two</title></item></rdf:RDF>";

        // What SyndicatedPlayer does with a feed when its region names no transform.
        private static string DefaultTransform(XmlDocument feed)
        {
            var transform = new XslCompiledTransform();
            using (var reader = XmlReader.Create(new System.IO.StringReader(Signage.Rss.Resources.DefaultRssTransform)))
                transform.Load(reader, XmlDataParser.CreateXsltSettings(), XmlDataParser.CreateStylesheetResolver());
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
                transform.Transform(feed, writer);
            return text.ToString();
        }

        private static SyndicatedAssets Assets(Action<ValidationEventArgs<XmlDocument, string>> validate)
        {
            var assets = new SyndicatedAssets(new SyndicatedContent { Name = "News" }, new BasicContext());
            assets.ValidateFeed += (_, e) => validate(e);
            return assets;
        }

        [Theory]
        [InlineData(Rss)]
        [InlineData(Atom)]
        [InlineData(Rdf)]
        public void FeedUpdate_IsAccepted_AndGivesItemTitles(string xml)
        {
            string text = null;
            var assets = Assets(e => e.Output = text = DefaultTransform(e.Input));
            var feed = new XmlDocument();
            feed.LoadXml(xml);

            var result = CachedDocumentChangingResult.Success;
            assets.CachedDocumentChanging(null, null, feed, ref result);

            Assert.Equal(CachedDocumentChangingResult.Success, result);
            Assert.Equal("One  \u25CF  Two", text);
        }

        [Fact]
        public void FeedUpdate_IsVetoed_WhenNotXmlInvalidOrThrowing()
        {
            var document = new XmlDocument();
            document.LoadXml(Rss);
            var cases = new (object Proposed, Action<ValidationEventArgs<XmlDocument, string>> Validate)[]
            {
                ("<rss/>", e => e.Output = "x"),
                (document, e => e.IsValid = false),
                (document, e => throw new XmlException("bad feed")),
            };
            foreach (var c in cases)
            {
                var result = CachedDocumentChangingResult.Success;
                Assets(c.Validate).CachedDocumentChanging(null, null, c.Proposed, ref result);
                Assert.Equal(CachedDocumentChangingResult.Failure, result);
            }
        }

        [Fact]
        public void HtmlContents_EncodeFeedText_AndKeepTheDescriptionMarkup()
        {
            var document = new XmlDocument();
            document.LoadXml("<rss><channel><title>Tom &amp; Jerry</title><item><title>Fish &amp; Chips</title><description>&lt;b&gt;Hot&lt;/b&gt;</description></item></channel></rss>");
            var feed = new Signage.Rss.RssReader().Retrieve(document);

            var html = new Signage.Rss.RssHtmlMaker().GetHtmlContents(feed, "<h1>%Title%</h1>%Items%", "<li>%Title%: %Description%", "</li>");

            Assert.Equal("<h1>Tom &amp; Jerry</h1><li>Fish &amp; Chips: <b>Hot</b></li>", html);
        }
    }

    public class ContentFeedRowTests
    {
        [Fact]
        public void Recurrences_FromPropertiesWin_ElseFromColumn()
        {
            var row = new Event();
            row.SetValue(ContentFeedUtil.RecurrencesKey, "[{\"isAllDay\":true},{\"isAllDay\":true}]");

            var fromColumn = ContentFeedUtil.GetRecurrences(row, null, out bool columnParsed);
            Assert.True(columnParsed);
            Assert.Equal(2, fromColumn.Count());

            var properties = ContentFeedItemProperties.FromJson("{\"Recurrences\":{\"isAllDay\":true}}");
            var fromProperties = ContentFeedUtil.GetRecurrences(row, properties, out bool propertiesParsed);
            Assert.True(propertiesParsed);
            Assert.True(Assert.Single(fromProperties).IsAllDay);
        }

        [Fact]
        public void Recurrences_BadJson_IsReported()
        {
            var row = new Event();
            row.SetValue(ContentFeedUtil.RecurrencesKey, "{not json");
            Assert.Null(ContentFeedUtil.GetRecurrences(row, null, out bool parsed));
            Assert.False(parsed);
            Assert.Null(ContentFeedItemProperties.FromJson("{not json"));
        }
    }

    public class ChartGeneratorTests
    {
        [Fact]
        public void PieChart_WithNoFieldsChosenYet_IsStillWritten()
        {
            var content = new ChartContent { Layout = new ChartLayout { Type = ChartType.Pie } };

            var html = new Signage.Charts.ChartGenerator(content, null).Generate();

            Assert.Contains("<igc-pie-chart", html);
            Assert.DoesNotContain("value-member-path", html);
        }

        [Fact]
        public void Css_UsesADecimalPoint_UnderACommaCulture()
        {
            Cultures.German(() =>
            {
                var format = new TextFormat { FamilyName = "Arial", SizeInPoints = 10.5f };
                Assert.StartsWith("10.5pt ", Signage.Charts.ChartGeneratorBase.FormatToCss(format));
                Assert.Equal("rgba(1, 2, 3, 0.2)", Signage.Charts.ChartGeneratorBase.ColorToCss(System.Drawing.Color.FromArgb(51, 1, 2, 3)));
            });
        }
    }

    public class ScriptParsingTests
    {
        [Fact]
        public void Arguments_DecodeAUnicodeEscapeOnce()
        {
            var args = new Signage.Scripts.ArgumentCollector("\\u0041b, c").Arguments;
            Assert.Equal(new[] { "Ab", "c" }, args);
        }

        [Fact]
        public void MapScripts_ReadDotDecimalNumbers_UnderACommaCulture()
        {
            Cultures.German(() =>
            {
                var popup = new Signage.Scripts.ScriptStatement("Map", null, "ShowPopup", new[] { "Info", "X=1.5", "Y=2.25" });
                Assert.True(new Signage.Wayfinding.PopupCommandParser().TryCreate(popup, out var popupCommand));
                Assert.Equal(new ZalvaTro.Base.PointD(1.5, 2.25), popupCommand.Location);
                var zoom = new Signage.Scripts.ScriptStatement("Map", null, "ZoomTo", new[] { "1.5" });
                Assert.True(new Signage.Wayfinding.PanZoomCommandParser().TryCreate(zoom, out var zoomCommand));
                Assert.Equal(1.5, zoomCommand.ContentScaleOrFactor);
            });
        }

        [Fact]
        public void FieldCommand_ReadsACommaSeparatedBandList_UnderASemicolonCulture()
        {
            Cultures.German(() =>
            {
                var host = new TestHost();
                var player = new Signage.LiveData.LiveDataPlayer(new EventListContent { Name = "List" }, new InitialState(host, null, false, host.Context));
                var statement = new Signage.Scripts.ScriptStatement(null, null, "FieldPlay", new[] { "label=Video", "bands=1,3" });
                Assert.Equal(new[] { 0, 2 }, new Signage.LiveData.FieldScriptHandler(player, statement).BandIndexes);
            });
        }
    }

    public class PlayerContextTests
    {
        [Fact]
        public void AppVariableLookup_WithSkipGlobals_IgnoresAGlobalValue()
        {
            var root = new PlayerContext(new Channel(), null);
            root.SetGlobalRuntimeVariable("Mode", "global");
            var schApp = new ContentManager.DataModel.Apps.ScheduledSignApp { Content = new ContentManager.DataModel.Apps.SignApp() };
            var app = new Signage.Apps.ScheduledAppContext(new ScheduledContentContext(root, schApp), schApp, null, null);
            app.OverridingVariables = new Dictionary<string, string> { { "Mode", "app" } };

            Assert.True(app.TryGetVariableValue("Mode", null, true, out var value));
            Assert.Equal("app", value);
        }

        [Fact]
        public void AppDomainVariable_SetAndUnsetThroughTheAppPlayersContext_KeepsToTheAppsDomain()
        {
            var root = new PlayerContext(new Channel(), null);
            root.SetDomainRuntimeVariable("Mode", "channel");
            var manifest = new ContentManager.DataModel.Apps.SignAppManifest { Id = Guid.NewGuid() };
            var schApp = new ContentManager.DataModel.Apps.ScheduledSignApp { Content = new ContentManager.DataModel.Apps.SignApp { Manifest = manifest } };
            var appPlayerContext = new ScheduledContentContext(root, schApp); // an AppPlayer's context
            var app = new Signage.Apps.ScheduledAppContext(appPlayerContext, schApp, null, null);

            appPlayerContext.SetDomainRuntimeVariable("Mode", "app");
            Assert.True(app.TryGetDomainRuntimeVariableValue("Mode", out var value));
            Assert.Equal("app", value);
            Assert.True(root.TryGetDomainRuntimeVariableValue("Mode", out value));
            Assert.Equal("channel", value);

            appPlayerContext.UnsetDomainRuntimeVariable("Mode"); // as the AppPlayer does when its app unsets a persistent domain variable
            Assert.False(root.TryGetDomainRuntimeVariable(manifest.Id, "Mode", out _));
            Assert.True(root.TryGetDomainRuntimeVariableValue("Mode", out value));
            Assert.Equal("channel", value);
        }
    }

    public class PlaylistScriptTests
    {
        [Fact]
        public void ExecuteCommand_WaitingForAShellCommandWithLargeOutput_Returns()
        {
            // A stand-in for "cmd /c COMMAND" that runs COMMAND with /bin/sh.
            var dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cmd-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(dir);
            var cmd = System.IO.Path.Combine(dir, "cmd");
            System.IO.File.WriteAllText(cmd, "#!/bin/sh\nshift\nexec /bin/sh -c \"$*\"\n");
            System.Diagnostics.Process.Start("chmod", "+x " + cmd).WaitForExit();
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", dir + System.IO.Path.PathSeparator + path);
            try
            {
                // ExecuteCommand reads no state; a PlaylistPlayer can't be made under Mono (no System.Speech).
                var handler = (PlaylistPlayerScriptHandler)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(PlaylistPlayerScriptHandler));

                var run = System.Threading.Tasks.Task.Run(() => handler.ExecuteCommand(new[] { "IsShellCommand=true,WaitForExit=true", "seq 100000" }));
                Assert.True(run.Wait(TimeSpan.FromSeconds(30)));
                Assert.True(run.Result);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                System.IO.Directory.Delete(dir, true);
            }
        }
    }

    public class TvPlayerTests
    {
        [Fact]
        public void PlainChannelMessageAfterOneWithASubchannel_TunesNoSubchannel()
        {
            var host = new TestHost();
            var player = new Signage.TV.TvPlayer(new TvContent { Name = "TV" }, new InitialState(host, null, false, host.Context));
            var message = new QueryContainer();
            message.Pairs["Channel"] = "5.2";
            player.SendMessage(message);
            Assert.Equal(2, player.SubChannel);

            message = new QueryContainer();
            message.Pairs["Channel"] = "7";
            player.SendMessage(message);
            Assert.Equal(7, player.Channel);
            Assert.Equal(-1, player.SubChannel);
        }
    }

    public class MapPlayerTests
    {
        [Fact]
        public void TopologyForFloor_WithoutFloorData_IsNull()
        {
            var host = new TestHost();
            var player = new Signage.Wayfinding.MapPlayer(new MapContent { Name = "Map", FloorData = null }, new InitialState(host, null, false, host.Context));
            Assert.Null(player.TopologyForFloor(0));
        }
    }
}
