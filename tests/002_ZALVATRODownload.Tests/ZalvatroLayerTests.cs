using System;
using ZALVATRO.UtilWebApiClient;
using ZalvaTro.Download.Layers;
using Xunit;

/// <summary>
/// The web service transfer layer's one-request-at-a-time rule.
/// </summary>
public class ZalvatroLayerTests
{
    [Fact]
    public void RequestFailingAtOnce_LeavesTheLayerFreeForTheNextRequest()
    {
        using (var layer = new ZalvatroLayer(new HttpClientFactory()))
        {
            int errors = 0;
            layer.FatalError += (s, e) => errors++;

            // No connection is open, so each request fails at once through FatalError.
            layer.DeleteFile("a.txt");
            layer.CreateDirectory("b");
            Assert.Equal(2, errors);
        }
    }
}
