using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using ContentManager.DataModel;
using Signage;
using Signage.Contents;
using Signage.Office;
using Xunit;
using ZalvaTro.Contracts.PlayerViews;
using ZalvaTro.Download.Context;

namespace ZalvaTro.PlayerViewOffice.Tests
{
    /// <summary>A host player whose marshalled calls wait in a queue, as on the player's thread.</summary>
    internal class QueueHost : IPlayer, IPlayerSynchronizer
    {
        public readonly BlockingCollection<Action> Queued = new BlockingCollection<Action>();
        public bool InvokeRequired => false;
        public bool CanInvoke => true;
        public IPlayerContext Context { get; } = new BasicContext();
        public bool IsDisposed => false;
        public Signage.Playlists.PlaylistPlayer PlaylistPlayer => null;
        public ZalvaTro.Contracts.Contents.IScheduledAny ScheduledItem => null;
        public void BeginInvoke(Delegate method) => BeginInvoke(method, new object[0]);
        public void BeginInvoke(Delegate method, params object[] args) => Queued.Add(() => method.DynamicInvoke(args));

        public void RunNext() { Assert.True(Queued.TryTake(out var next, TimeSpan.FromSeconds(10))); next(); }
    }

    internal class OfficePlayer : MicrosoftOfficePlayer
    {
        public OfficePlayer(QueueHost host) : base(new PowerPointContent { Name = "Deck" }, new InitialState(host, null, false, host.Context)) { }
        // The path is set without StartPlayer, whose full player start is not what these tests follow.
        public void SetDocument(string path) => typeof(MicrosoftOfficePlayer).GetProperty(nameof(DocumentPath)).SetValue(this, path);
    }

    public class OfficeViewerHostTests
    {
        private static StartingEventArgs Starting(ContentPlayer player) => new StartingEventArgs(new StartOperation(player), 1, Guid.NewGuid());

        [Fact]
        public void Start_OpensOnThePlayerThread_AndReportsUnableToPlay_WhenTheViewerRefuses()
        {
            // The viewer's licence can't be checked here, so it refuses every document.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pptx");
            File.WriteAllText(file, "deck");
            try
            {
                var host = new QueueHost();
                var player = new OfficePlayer(host);
                player.SetDocument(file);
                int unable = 0, opened = 0;
                player.UnableToPlay += (_, _) => unable++;
                using var viewer = new OfficeViewerHost(player);
                viewer.DocumentOpened += (_, _) => opened++;

                viewer.Start(Starting(player));
                Assert.NotNull(viewer.Plugin);
                Assert.Equal(0, unable);
                host.RunNext();

                Assert.Equal(1, unable);
                Assert.Equal(0, opened);
                Assert.False(viewer.IsActivated);
            } finally { File.Delete(file); }
        }

        [Fact]
        public void Bounds_HiddenViewerStaysFullSizeJustOffScreen_VisibleOneTakesTheBounds()
        {
            var player = new OfficePlayer(new QueueHost());
            using var viewer = new OfficeViewerHost(player);
            viewer.Start(Starting(player));
            Assert.Equal(new Rectangle(-790, -589, 790, 589), viewer.Plugin.Bounds);

            viewer.PluginBounds = new Rectangle(10, 20, 300, 200);
            Assert.Equal(new Rectangle(-300, -200, 300, 200), viewer.Plugin.Bounds);

            viewer.IsOfficeViewerVisible = true;
            Assert.Equal(new Rectangle(10, 20, 300, 200), viewer.Plugin.Bounds);

            viewer.PluginBounds = Rectangle.Empty;
            Assert.Equal(new Rectangle(10, 20, 300, 200), viewer.Plugin.Bounds);
        }
    }
}
