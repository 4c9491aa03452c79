using System;
using ContentManager.DataModel;
using Signage.Contents;
using Signage.Video;
using Xunit;
using ZalvaTro.Download.Context;

namespace ZalvaTro.PlayerViewVlc.Tests
{
	public class VlcPluginHostTests
	{
		[Fact]
		public void StartWithoutVlcGivesUpQuietlyAndLeavesNothingToStop()
		{
			// No VLC is installed here: no install folder is recorded and the engine cannot load.
			Assert.False(VlcPluginHost.IsVlcInstalled);

			var player = new VideoPlayer(new VideoContent { Name = "Video" }, new InitialState((Signage.IPlayer)null, null, false, new BasicContext()));
			var host = new VlcPluginHost(player);
			bool started = false;
			host.PlayerStarted += (s, e) => started = true;

			host.Start();

			Assert.Null(host.Plugin);
			Assert.False(host.DidPlayerStart);
			Assert.False(started);

			// With no engine left behind, the transport calls and a repeated disposal do nothing.
			host.Pause();
			host.Resume();
			host.Stop();
			host.Dispose();
			host.Dispose();
		}
	}
}
