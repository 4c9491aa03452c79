using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;
using ZALVATRO.WpfPlayerPreview.Hsp;

namespace ZALVATRO.WpfPlayerPreview.Tests
{
    /// <summary>
    /// The HSP preview host answering the requests the HSP container sends over its pipe. The pipes themselves are
    /// Windows message-mode named pipes, which Mono does not offer on Linux, so each request is handed to the
    /// service's pipe handler as the listener would hand it on.
    /// </summary>
    public class HspContainerServiceTests
    {
        private static readonly MethodInfo Handler =
            typeof(HspContainerService).GetMethod("Listener_Handler", BindingFlags.Instance | BindingFlags.NonPublic);

        private static async Task<JsonElement> Send(HspContainerService service, object request)
        {
            using var stream = new MemoryStream(JsonSerializer.SerializeToUtf8Bytes(request));
            byte[] reply = await (Task<byte[]>)Handler.Invoke(service, new object[] { stream });
            return JsonDocument.Parse(reply).RootElement;
        }

        [Fact]
        public async Task Init_from_the_container_is_accepted_and_names_its_pipe()
        {
            var received = new List<HspContainerRequest>();
            using var service = new HspContainerService("HspTest" + Guid.NewGuid().ToString("N"));
            service.RequestReceived += (s, r) => received.Add(r);

            JsonElement reply = await Send(service, new { type = "INIT", pipeName = "CXBPlayerPipe" });

            Assert.True(reply.GetProperty("success").GetBoolean());
            Assert.Equal("CXBPlayerPipe", Assert.IsType<HspInitialization>(Assert.Single(received)).PipeName);
        }

        [Fact]
        public async Task Container_errors_are_handed_on_and_bad_requests_get_a_failed_reply()
        {
            var received = new List<HspContainerRequest>();
            using var service = new HspContainerService("HspTest" + Guid.NewGuid().ToString("N"));
            service.RequestReceived += (s, r) => received.Add(r);

            JsonElement error = await Send(service, new { type = "error", message = "content failed" });
            Assert.True(error.GetProperty("success").GetBoolean());
            Assert.Equal("content failed", Assert.IsType<HspError>(Assert.Single(received)).Message);

            JsonElement unknown = await Send(service, new { type = "dance" });
            Assert.False(unknown.GetProperty("success").GetBoolean());
            Assert.Contains("dance", unknown.GetProperty("message").GetString());

            Assert.False((await Send(service, new { pipeName = "x" })).GetProperty("success").GetBoolean());
            Assert.False((await Send(service, new { type = "init" })).GetProperty("success").GetBoolean());
            Assert.False((await Send(service, new { type = "error" })).GetProperty("success").GetBoolean());
            Assert.Single(received);
        }

        [Fact]
        public async Task The_host_asks_nothing_of_a_container_that_has_not_sent_Init()
        {
            using var service = new HspContainerService("HspTest" + Guid.NewGuid().ToString("N"));

            await Assert.ThrowsAsync<InvalidOperationException>(() => service.RequestPlayInfo());
        }
    }
}
