using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CloudApi;
using ContentManager.Util;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;
using ZALVATRO.MQTTnet;
using ZALVATRO.UtilWebApiClient;

namespace ZALVATRO.DeviceManagement.Tests
{
    /// <summary>
    /// The cloud stand-in refuses every activation (LicenseManagerTests keeps that), so what the licence guards is
    /// tested behind it: a CloudClient built straight from a device configuration and certificate the test makes
    /// for a device the stand-in knows.
    /// </summary>
    public class DeviceManagementTests : IDisposable
    {
        private static readonly Guid CompanyId = Guid.NewGuid();
        private readonly CloudApiServer _server = new CloudApiServer();
        private readonly HttpClientFactory _http = new HttpClientFactory();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "dm-tests-" + Guid.NewGuid());
        private readonly Protector _protector = new Protector();
        private readonly FakeMqtt _mqtt = new FakeMqtt();

        public DeviceManagementTests()
        {
            _server.Start();
            Settings.BaseUrl = _server.BaseUrl + "device-management";
        }

        public void Dispose()
        {
            _server.Stop();
            _server.StopMqtt();
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        internal class Protector : IDataProtector
        {
            public List<string> Protected { get; } = new List<string>();
            public string Protect(string data) { Protected.Add(data); return Convert.ToBase64String(Encoding.UTF8.GetBytes(new string(data.Reverse().ToArray()))); }
            public string Unprotect(string data) => new string(Encoding.UTF8.GetString(Convert.FromBase64String(data)).Reverse().ToArray());
        }

        /// <summary>Keeps the certificate in the licence JSON as a PFX under its password.</summary>
        internal class PfxRepository : ICloudLicenseCertificateRepository
        {
            public X509Certificate2 Read(JsonElement json, string certPassword) => new X509Certificate2(Convert.FromBase64String(json.GetNonEmptyString("pfx")), certPassword, X509KeyStorageFlags.Exportable);
            public void Write(X509Certificate2 clientCert, IDictionary<string, object> dict, string certPassword) => dict["pfx"] = Convert.ToBase64String(clientCert.Export(X509ContentType.Pfx, certPassword));
            public void Erase(X509Certificate2 clientCert) { }
        }

        internal class FakeMqtt : IMqttClient, IMqttClientFactory, ICommandExecutorFactory, ICommandExecutor
        {
            public MqttConnectionType PreferredConnectionType { get; set; }
            public bool IsConnected { get; private set; }
            public List<string> Subscriptions { get; } = new List<string>();
            public List<(string Topic, string Json)> Published { get; } = new List<(string, string)>();
            public event EventHandler? Disconnected;
            public event EventHandler<MqttMessageReceivedEventArgs>? MessageReceived;
            public IMqttClient Create(MqttConnectionType mqttConnectionType) => this;
            public Task<CloudClientMqttConnectionState> PrepareConnect(IotClientConfiguration config, CloudClientMqttConnectionState state) => Task.FromResult(state);
            public Task Connect(IotClientConfiguration config) { IsConnected = config.ClientCertificate!.HasPrivateKey; return Task.CompletedTask; }
            public Task Subscribe(string topic) { Subscriptions.Add(topic); return Task.CompletedTask; }
            public Task Publish(string topic, byte[] payload) { lock (Published) Published.Add((topic, payload == null ? "null" : Encoding.UTF8.GetString(payload))); return Task.CompletedTask; }
            public void Disconnect() { IsConnected = false; Disconnected?.Invoke(this, EventArgs.Empty); }
            public void Receive(string topic, string json) => MessageReceived?.Invoke(this, new MqttMessageReceivedEventArgs(topic, Encoding.UTF8.GetBytes(json)));
            public string[] PublishedTo(string topicEnd) { lock (Published) return Published.Where(p => p.Topic.EndsWith(topicEnd)).Select(p => p.Json).ToArray(); }
            public ICommandExecutor CreateExecutor(PlayerCommandMessage message) => this;
            public CommandExecutionResult Execute() => CommandExecutionResult.CreateSuccess();
        }

        /// <summary>049's MQTT client over plain TCP to the stand-in's broker.</summary>
        internal class BrokerMqtt : IMqttClientFactory
        {
            private readonly int _port;
            public BrokerMqtt(int port) => _port = port;
            public MqttConnectionType PreferredConnectionType => MqttConnectionType.TlsAlpn;
            public IMqttClient Create(MqttConnectionType mqttConnectionType) => new MqttNetClient(async config =>
            {
                var tcp = new TcpClient();
                await tcp.ConnectAsync(IPAddress.Loopback, _port);
                return tcp.GetStream();
            });
        }

        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
            Assert.True(condition());
        }

        /// <summary>A device the stand-in knows, and a client holding a certificate made here for it.</summary>
        private CloudClient Client(IMqttClientFactory? mqtt = null)
        {
            string deviceId = Guid.NewGuid().ToString();
            _server.AddDevice(CompanyId, deviceId, "Lobby", "activated", null, new Dictionary<string, string>());
            var (certificatePem, privateKeyPem) = NewClientCertificate(deviceId);
            var config = new IotClientConfiguration(new Uri(_server.BaseUrl).Host, null, deviceId, "Lobby", CompanyId.ToString(), _protector.Protect("pw"), null)
            {
                ClientCertificate = IotClientConfiguration.CertficateFromBytes(CryptoUtil.ConvertToPfx(certificatePem, privateKeyPem, "pw"), "pw")
            };
            return new CloudClient(config, _mqtt, mqtt ?? _mqtt, _http);
        }

        private static (string CertificatePem, string PrivateKeyPem) NewClientCertificate(string deviceId)
        {
            var random = new SecureRandom();
            var keyGenerator = new RsaKeyPairGenerator();
            keyGenerator.Init(new KeyGenerationParameters(random, 2048));
            AsymmetricCipherKeyPair keyPair = keyGenerator.GenerateKeyPair();
            var certGenerator = new X509V3CertificateGenerator();
            certGenerator.SetSerialNumber(new BigInteger(64, random).Add(BigInteger.One));
            certGenerator.SetIssuerDN(new X509Name("CN=test device CA"));
            certGenerator.SetSubjectDN(new X509Name("CN=" + deviceId));
            certGenerator.SetNotBefore(DateTime.UtcNow.AddMinutes(-5));
            certGenerator.SetNotAfter(DateTime.UtcNow.AddDays(1));
            certGenerator.SetPublicKey(keyPair.Public);
            var certificate = certGenerator.Generate(new Asn1SignatureFactory("SHA256WithRSA", keyPair.Private, random));
            return (Pem(certificate), Pem(keyPair.Private));
        }

        private static string Pem(object value)
        {
            using var writer = new StringWriter();
            new PemWriter(writer).WriteObject(value);
            return writer.ToString();
        }

        [Theory]
        [InlineData("{}", MqttConnectionType.TlsAlpn, "certificate not supplied")]
        [InlineData("{\"certificate\":{\"certificatePem\":\"c\",\"privateKey\":\"k\"}}", MqttConnectionType.TlsAlpn, "thing not supplied")]
        [InlineData("{\"certificate\":{\"certificatePem\":\"c\",\"privateKey\":\"k\"},\"thing\":{\"thingName\":\"t\",\"attributes\":{}},\"endpointAddress\":\"\"}", MqttConnectionType.TlsAlpn, "endpointAddress not supplied")]
        [InlineData("{\"certificate\":{\"certificatePem\":\"c\",\"privateKey\":\"k\"},\"thing\":{\"thingName\":\"t\",\"attributes\":{}},\"endpointAddress\":\"e\",\"cloudAttributes\":{}}", MqttConnectionType.WebSocket, "credentialsProviderEndpointAddress not supplied")]
        public void ActivationSuccess_NamesTheFirstMissingItem(string json, MqttConnectionType type, string message)
        {
            var e = Assert.Throws<ArgumentException>(() => ActivationSuccess.Parse(JsonSerializer.Deserialize<JsonElement>(json), type));
            Assert.StartsWith(message, e.Message);
        }

        [Fact]
        public async Task Client_Connects_TakesTheToken_AndReportsCommands()
        {
            using var client = Client();
            string? token = null;
            client.TokenReceived += (s, e) => token = e.Value.Token;
            await client.ConnectMqtt();
            await client.RequestToken();

            Assert.Equal(6, _mqtt.Subscriptions.Count);
            Assert.Contains("\"Request\":\"token\"", _mqtt.PublishedTo("/request").Single());

            string deviceTopic = $"companies/{CompanyId}/devices/{client.DeviceId}";
            _mqtt.Receive(deviceTopic, "{\"token\":\"tok-1\"}");
            WaitFor(() => token == "tok-1");
            _mqtt.Receive(deviceTopic, "{\"command\":\"playerCommand\",\"commandName\":\"Reboot\",\"requestId\":\"r1\",\"eventId\":\"e1\"}");
            WaitFor(() => _mqtt.PublishedTo("/command").Length == 2);
            Assert.Contains("\"status\":\"CONFIRMED\"", _mqtt.PublishedTo("/command")[0]);
            Assert.Contains("\"status\":\"SUCCESS\"", _mqtt.PublishedTo("/command")[1]);
        }

        [Fact]
        public async Task PlayerStopped_IsReportedAsNotConnected()
        {
            using var client = Client();
            await client.ConnectMqtt();
            await client.NotifyPlayerStopped(3);
            var stopped = Assert.Single(_mqtt.PublishedTo("/devicestate"));
            Assert.Contains("\"Status\":\"disconnected\"", stopped);
            Assert.Contains("\"Connected\":false", stopped);
        }

        [Fact]
        public async Task DeviceStatus_IsRead_AndAnUnknownStatusThrows()
        {
            using var client = Client();
            Assert.Equal(DeviceStatus.Activated, await client.GetStatus());
            _server.SetDeviceStatus(CompanyId, client.DeviceId, "suspended");
            await Assert.ThrowsAsync<Exception>(() => client.GetStatus());
            _server.SetDeviceStatus(CompanyId, client.DeviceId, "deleted");
            Assert.Equal(DeviceStatus.Deleted, await client.GetStatus());
        }

        private static byte[] Zip(string entryName)
        {
            using var buffer = new MemoryStream();
            using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(zip.CreateEntry(entryName).Open()))
                writer.Write("setup");
            return buffer.ToArray();
        }

        [Theory]
        [InlineData("setup.exe", true)]
        [InlineData("bin/setup.exe", true)]   // in a sub-folder
        [InlineData("../outside.exe", false)]
        public async Task SoftwareUpdate_FromTheShadow_IsDownloadedWithTheTokenAndUnzipped(string entryName, bool installs)
        {
            using var client = Client();
            await client.ConnectMqtt();
            _server.SetSoftwareUpdate(CompanyId, client.DeviceId, Zip(entryName));
            string[]? files = null;
            client.SoftwareUpdateReceived += (s, e) => { files = e.Directory.GetFiles("*", SearchOption.AllDirectories).Select(f => f.Name).ToArray(); e.Cancel = true; };
            client.ShadowUpdateDelta += (s, e) => e.NewState = new Dictionary<string, object>();

            _mqtt.Receive($"$aws/things/{client.DeviceId}/shadow/update/delta", "{\"version\":3,\"state\":{\"softwareUpdate\":{\"eventId\":\"ev-1\"}}}");
            WaitFor(() => _mqtt.PublishedTo("/shadow/update").Length == 1);
            Assert.Contains("\"softwareUpdate\":{\"eventId\":\"ev-1\"}", _mqtt.PublishedTo("/shadow/update")[0]);
            _mqtt.Receive($"companies/{CompanyId}", "{\"token\":\"" + _server.IssueDeviceToken(CompanyId, client.DeviceId) + "\"}");

            WaitFor(() => _mqtt.PublishedTo("/command").Any(s => s.Contains("FAILED")));
            Assert.Equal(installs ? new[] { "setup.exe" } : null, files);
        }

        [Fact]
        public async Task ShadowDelta_OverTheBroker_IsRaisedAndReportedBack()
        {
            _server.StartMqtt();
            using var client = Client(new BrokerMqtt(_server.MqttPort));
            IDictionary<string, JsonElement>? state = null;
            client.ShadowUpdateDelta += (s, e) => { state = e.State; e.NewState = new Dictionary<string, object> { ["volume"] = 40 }; };
            await client.ConnectMqtt();

            // the client does not wait for its SUBACKs
            string shadow = $"$aws/things/{client.DeviceId}/shadow/update";
            WaitFor(() => _server.MqttSubscribed(shadow + "/delta"));
            Assert.Equal(1, _server.PublishMqtt(shadow + "/delta", "{\"version\":4,\"state\":{\"volume\":40}}"));
            WaitFor(() => _server.MqttPublished(shadow).Length == 1);
            Assert.Equal(40, state!["volume"].GetInt32());
            Assert.Contains("\"reported\":{\"volume\":40}", _server.MqttPublished(shadow)[0]);
        }

        [Fact]
        public async Task ShadowGetAccepted_AppliesItsDelta_AndReportsBack()
        {
            using var client = Client();
            IDictionary<string, JsonElement>? state = null;
            client.ShadowUpdateDelta += (s, e) => { state = e.State; e.NewState = new Dictionary<string, object> { ["volume"] = 40 }; };
            await client.ConnectMqtt();
            await client.GetShadow();

            _mqtt.Receive($"$aws/things/{client.DeviceId}/shadow/get/accepted", "{\"version\":5,\"state\":{\"desired\":{\"volume\":40},\"reported\":{\"volume\":10},\"delta\":{\"volume\":40}}}");
            WaitFor(() => _mqtt.PublishedTo("/shadow/update").Length == 1);
            Assert.Equal(40, state!["volume"].GetInt32());
            Assert.Contains("\"reported\":{\"volume\":40}", _mqtt.PublishedTo("/shadow/update")[0]);
        }

        [Fact]
        public async Task Uploads_PostLogsAsAZip_AndScreenshotsFallBackToTheAlternativeUrl()
        {
            using var client = Client();
            Directory.CreateDirectory(_folder);
            string log = Path.Combine(_folder, "Service.log");
            File.WriteAllText(log, "log line");
            var (url, fields) = _server.CreateUploadForm("logs/1.zip");
            var body = JsonSerializer.Serialize(new { command = "logs", uploadUrl = url, uploadBody = fields, destination = "PlayerLogs_1.zip" });
            await client.UploadLogs(LogMessage.FromJson(JsonSerializer.Deserialize<JsonElement>(body)), new[] { log });
            var (zip, name) = _server.UploadedFile("logs/1.zip")!.Value;
            Assert.Equal("PlayerLogs_1.zip", name);
            Assert.Equal("Service.log", new ZipArchive(new MemoryStream(zip)).Entries.Single().FullName);

            var (altUrl, altFields) = _server.CreateUploadForm("shots/1.png");
            string V1(IDictionary<string, string> f) => JsonSerializer.Serialize(new Dictionary<string, string> { ["key"] = f["key"], ["policy"] = "p", ["signature"] = f["signature"], ["x-amz-security-token"] = "t", ["AWSAccessKeyId"] = "a" });
            string shot = $"{{\"command\":\"screenshot\",\"uploadUrl\":\"{url}\",\"uploadBody\":{V1(fields)},\"alternativeUrl\":\"{altUrl}\",\"alternativeBody\":{V1(altFields)},\"width\":\"64\"}}";
            var message = ScreenshotMessage.FromJson(JsonSerializer.Deserialize<JsonElement>(shot));
            Assert.Equal(64, message.Width);
            _server.CreateUploadForm("logs/1.zip"); // the first form's signature is no longer valid
            await client.UploadScreenshot(message, new MemoryStream(new byte[] { 1, 2, 3 }), "screen.png");
            Assert.Equal(new byte[] { 1, 2, 3 }, _server.UploadedFile("shots/1.png")!.Value.File);
        }

        [Fact]
        public void RetryStrategy_BacksOffOnFailures_AndChecksTheStatusEveryTenth()
        {
            var strategy = new CloudClientConnectionRetryStrategy();
            var attempts = Enumerable.Range(0, 11).Select(i => strategy.BeginAttempt()).Select(a => { strategy.EndAttempt(a, false); return a; }).ToList();
            Assert.Equal(new[] { 0, 1, 5, 10, 60, 300, 300 }, attempts.Take(7).Select(a => (int)a.Delay.TotalSeconds));
            Assert.Equal(new[] { 10 }, attempts.Select((a, i) => (a, i)).Where(x => x.a.ShouldCheckDeviceStatus).Select(x => x.i));
        }
    }
}
