using System.Threading;
using ZalvaTro.Download;
using Xunit;

/// <summary>
/// The UDP data adapter's state machine thread.
/// </summary>
public class UDPDataAdapterTests
{
    [Fact]
    public void NonUdpSource_ThreadStopsOnShutDown()
    {
        var adapter = new UDPDataAdapter();
        Assert.False(adapter.SetSource("http://localhost/feed"));
        adapter.Start();

        adapter.ShutDown();
        Assert.Equal(ThreadState.Stopped, adapter.CurrentThreadState & ThreadState.Stopped);
    }
}
