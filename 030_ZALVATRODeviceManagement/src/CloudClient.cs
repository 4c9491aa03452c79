using ContentManager.Util;
using ZalvaTro.Base;
using ZALVATRO.CloudClient;
using ZALVATRO.CloudClient.Deployment;
using ZALVATRO.UtilWebApiClient;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVATRO.DeviceManagement
{
    /// <summary>
    /// The part of a CloudClient that is capable of MQTT communication
    /// </summary>
    internal class CloudClient : ICommandExecutorFactory, ISoftwareUpdateStatusReporter, IDisposable
    {
        /// <summary>
        /// Set once in the constructor and never null afterwards; CompanyId, DeviceId and every
        /// topic below are read from it on each access.
        /// </summary>
        private readonly IotClientConfiguration _iotClientConfig;
        private readonly ICommandExecutorFactory _commandExecutorFactory;
        /// <summary>
        /// Created lazily by ConnectMqtt and cleared by DisposeMqttClient. Reads and swaps happen
        /// under _lock so a publish racing a dispose sees either the client or null, never a
        /// half-torn state.
        /// </summary>
        private IMqttClient _mqttClient;
        private readonly IMqttClientFactory _mqttClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;

        /// <summary>
        /// Carries what PrepareConnect returned last time into the next attempt, so a reconnect
        /// starts from the previous state rather than a fresh one.
        /// </summary>
        private CloudClientMqttConnectionState _mqttConnectionState;
        /// <summary>
        /// Set to true only after Connect succeeds. MqttClient_Disconnected checks it, so a drop
        /// during PrepareConnect or Connect raises no Disconnected event.
        /// </summary>
        private bool _isMqttConnected;
        /// <summary>
        /// Non-null only while OpenMqttConnection is running. Concurrent callers of ConnectMqtt get
        /// this same task instead of starting a second attempt.
        /// </summary>
        private Task _mqttConnectionTask;

        private SoftwareUpdate _softwareUpdate;
        private SoftwareUpdateInfo _softwareUpdateInfo;

        /// <summary>
        /// Guards the client, connection task, connection state, connected flag and
        /// _softwareUpdate. Nothing awaits while holding it.
        /// </summary>
        private readonly object _lock = new object();

        //
        // Constructors
        //

        /// <summary>
        /// Instantiates and returns a new <see cref="CloudClient"/>.
        /// </summary>
        /// <param name="iotClientConfig">The combined configuration from AWS-IoT and the player's device ID and company ID. This parameter is required and cannot be null.</param>
        /// <param name="commandExecutorFactory">The factory to use to create command executors, which also handle control commands received from the SignFX cloud.</param>
        /// <param name="mqttClientFactory">The factory to use to obtain an MQTT client implementation.</param>
        /// <param name="httpClientFactory">The factory to use to obtain an HttpClient instance in order to communicate with the SignFX cloud via HTTPS</param>
        public CloudClient(IotClientConfiguration iotClientConfig, ICommandExecutorFactory commandExecutorFactory, IMqttClientFactory mqttClientFactory, IHttpClientFactory httpClientFactory)
        {
            // All four dependencies are required; a null fails here instead of later on first use.
            _iotClientConfig = iotClientConfig ?? throw new ArgumentNullException(nameof(iotClientConfig));
            _commandExecutorFactory = commandExecutorFactory ?? throw new ArgumentNullException(nameof(commandExecutorFactory));
            _mqttClientFactory = mqttClientFactory ?? throw new ArgumentNullException(nameof(mqttClientFactory));
            _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        }

        //
        // Properties
        //

        internal string CompanyId => _iotClientConfig.CompanyId;

        internal string DeviceId => _iotClientConfig.DeviceId;

        internal string DeviceName => _iotClientConfig.DeviceName;

        //
        // Methods implementing the ICommandExecutorFactory interface
        //
        public ICommandExecutor CreateExecutor(PlayerCommandMessage message)
        {
            // Delegates to the factory we were provided.
            return _commandExecutorFactory.CreateExecutor(message);
        }

        //
        // MQTT-related members.
        //

        private MqttTopic AttributesTopic
            => Topics.Attributes(CompanyId);

        private MqttTopic CompanyTopic
            => Topics.Company(CompanyId);

        private MqttTopic DeviceTopic
            => Topics.Device(CompanyId, DeviceId);

        private MqttTopic DeviceStateTopic
            => Topics.DeviceState(CompanyId);

        private MqttTopic LogsTopic
            => Topics.Logs(CompanyId);

        private MqttTopic RequestTopic
            => Topics.Request(CompanyId);

        private MqttTopic CommandTopic
            => Topics.Command(CompanyId);

        private MqttTopic PlayerToPlayerTopic
            => Topics.PlayerToPlayer(CompanyId);

        private MqttTopic ShadowUpdateTopic
            => Topics.ShadowUpdate(DeviceId);

        private MqttTopic ShadowUpdateAcceptedTopic
            => Topics.ShadowUpdateAccepted(DeviceId);

        private MqttTopic ShadowUpdateDocumentsTopic
            => Topics.ShadowUpdateDocuments(DeviceId);

        private MqttTopic ShadowUpdateRejectedTopic
            => Topics.ShadowUpdateRejected(DeviceId);

        private MqttTopic ShadowUpdateDeltaTopic
            => Topics.ShadowUpdateDelta(DeviceId);

        private MqttTopic ShadowGetTopic
            => Topics.ShadowGet(DeviceId);

        private MqttTopic ShadowGetAcceptedTopic
            => Topics.ShadowGetAccepted(DeviceId);

        private MqttTopic ShadowGetRejectedTopic
            => Topics.ShadowGetRejected(DeviceId);

        /// <summary>
        /// Only inbound topics are listed. Each entry needs a matching branch in
        /// MqttClient_MessageReceived or its messages fall through to HandleUnknownMessage.
        /// Publish-only topics such as ShadowUpdateTopic are not subscribed.
        /// </summary>
        private MqttTopic[] TopicsToSubscribe => new[]
        {
            CompanyTopic,
            DeviceTopic,
            ShadowUpdateDeltaTopic,
            ShadowUpdateRejectedTopic,
            ShadowGetAcceptedTopic,
            ShadowGetRejectedTopic
        };

        /// <summary>
        /// Starts the multi-step process of connecting to the SignFX MQTT broker.
        /// </summary>
        /// <returns>A <see cref="Task"/> that represents the operation.</returns>
        internal Task ConnectMqtt()
        {
            // Checked before taking the lock; a dispose that starts after this check can still
            // race with the connect below.
            AssertNotDisposed();

            lock (_lock)
            {
                // If _mqttConnectionTask is set, another invocation of this method is already attempting
                // to connect to SignFX MQTT today. This prevents concurrent connection attempts.
                if (_mqttConnectionTask != null)
                {
                    // Joining the running attempt keeps two PrepareConnect/Connect sequences from
                    // running on one client at once.
                    return _mqttConnectionTask;
                }

                // An existing but disconnected client is reused, keeping its event subscriptions,
                // rather than being replaced.
                if (_mqttClient != null)
                {
                    if (_mqttClient.IsConnected)
                    {
                        // Already connected. Just return a result.
                        return Task.CompletedTask;
                    }
                }
                else
                {
                    _mqttClient = _mqttClientFactory.Create(_iotClientConfig.MqttConnectionType);
                    // Both handlers are detached again in DisposeMqttClient. Add any new handler
                    // there too, or the disposed client keeps this instance alive.
                    _mqttClient.Disconnected += MqttClient_Disconnected;
                    _mqttClient.MessageReceived += MqttClient_MessageReceived;
                }

                // Cleared before the attempt so a Disconnected raised by the client during
                // reconnection is not reported as a drop.
                _isMqttConnected = false;
                // Started inside the lock so the field is set before any other caller can check
                // it. The attempt's finally clears it under the same lock.
                _mqttConnectionTask = OpenMqttConnection(_mqttConnectionState);

                return _mqttConnectionTask;
            }
        }

        /// <summary>
        /// Steps must run in order: credentials, then connect, then subscribe. A failure in any
        /// step faults the returned task, and the finally always frees the slot for the next
        /// ConnectMqtt.
        /// </summary>
        private async Task OpenMqttConnection(CloudClientMqttConnectionState connectionState)
        {
            try
            {
                //
                // Multi-stage process to make a full AWS MQTT connection.
                //

                // Step 1: Get credentials and prepare our client to use them to make a WebSockets connection.
                var updatedConnectionState = await _mqttClient
                    .PrepareConnect(_iotClientConfig, connectionState ?? new CloudClientMqttConnectionState())
                    .ConfigureAwait(false)
                    ;

                lock (_lock)
                {
                    // Saved as soon as credentials are prepared, so even if Connect fails the next
                    // attempt reuses this state.
                    _mqttConnectionState = updatedConnectionState;
                }

                // Step 2: Make the MQTT connection.
                try
                {
                    await _mqttClient.Connect(_iotClientConfig).ConfigureAwait(false);
                }
                catch (Exception innerEx)
                {
                    // Wrapping lets callers read MaybeWebExceptionStatus from the cause. Failures
                    // in PrepareConnect and Subscribe are not wrapped and surface as they are.
                    throw new CloudClientConnectionException("Error connecting to MQTT broker.", innerEx);
                }

                lock (_lock)
                {
                    // Set before subscribing, so if a subscribe fails the client still counts as
                    // connected and a later drop raises Disconnected.
                    _isMqttConnected = true;
                }

                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("MQTT connection opened.");
                }

                // Step 3: Subscribe to _wanted_ topics
                foreach (var topic in TopicsToSubscribe)
                {
                    // Subscriptions are sent one at a time and awaited. If one throws, the topics
                    // after it stay unsubscribed.
                    await _mqttClient.Subscribe(topic.ToString()).ConfigureAwait(false);
                }
            }
            finally
            {
                lock (_lock)
                {
                    // Runs on success and failure alike. If it were left set, every later
                    // ConnectMqtt would return this finished task and never reconnect.
                    _mqttConnectionTask = null;
                }
            }
        }

        //
        // Event handlers for inbound MQTT messages.
        //

        private async void MqttClient_MessageReceived(object sender, MqttMessageReceivedEventArgs e)
        {
            try
            {
                if (DeviceTopic.Equals(e.Topic))
                {
                    await HandleDeviceMessage(new DeviceMessage(CompanyId, DeviceId, MessageBody(e))).ConfigureAwait(false);
                }
                else if (CompanyTopic.Equals(e.Topic))
                {
                    await HandleCompanyMessage(new CompanyMessage(CompanyId, MessageBody(e))).ConfigureAwait(false);
                }
                else if (ShadowUpdateDeltaTopic.Equals(e.Topic))
                {
                    await HandleShadowUpdateDelta(MessageBody(e)).ConfigureAwait(false);
                }
                else if (ShadowGetAcceptedTopic.Equals(e.Topic))
                {
                    // The reply to GetShadow holds the whole shadow; its state.delta is what a delta
                    // message carries, so it is applied the same way. No delta means nothing pending.
                    var jbody = System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.JsonElement>(MessageBody(e), (System.Text.Json.JsonSerializerOptions)null);
                    if (jbody.TryGetProperty("state", out var state) && state.TryGetProperty("delta", out var delta))
                    {
                        await HandleShadowUpdateDelta($"{{\"version\":{jbody.GetProperty("version").GetRawText()},\"state\":{delta.GetRawText()}}}").ConfigureAwait(false);
                    }
                }
                else if (ShadowUpdateRejectedTopic.Equals(e.Topic) || ShadowGetRejectedTopic.Equals(e.Topic))
                {
                    // Both rejected topics are logged as Get requests, including update
                    // rejections.
                    HandleShadowError(new ShadowErrorEventArgs(MessageBody(e), ShadowRequestType.Get));
                }
                else
                {
                    HandleUnknownMessage(e.Message, e.Topic);
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error handling MQTT message.", ex);
            }
        }

        private static string MessageBody(MqttMessageReceivedEventArgs e)
        {
            return Encoding.UTF8.GetString(e.Message);
        }

        private static void HandleShadowError(ShadowErrorEventArgs e)
        {
            Logging.Logger.Error($"Received shadow error response. Request type: {e.RequestType}, Code: {e.Code}, Message=\"{e.Message}\", ClientToken=\"{e.ClientToken}\"");
        }

        private async Task HandleShadowUpdateDelta(string messageBody)
        {
            // The cached info is replaced on every delta, including with null when a delta carries
            // no software update. A newer delta discards an update that was waiting for a token.
            var shadowUpdate = new ShadowUpdate(messageBody);

            // We want to hold on to any software update info so we can automatically perform the
            // update if we ever receive our access token.
            _softwareUpdateInfo = shadowUpdate.SoftwareUpdateInfo;

            // First perform the shadow update.
            await shadowUpdate
                .Execute(this)
                .ConfigureAwait(false);

            // Now see if we have received an update _and_ have an access token.  If we do,
            // perform it.
            await CheckForPendingSoftwareUpdate().ConfigureAwait(false);
        }

        //
        // The following code kicks off the SoftwareUpdate instance in the most recent
        // software-update shadow delta received from the SignFX cloud once an access
        // token is available.
        //

        private async Task CheckForPendingSoftwareUpdate()
        {
            // Do we have a pending software update, and do we have an AccessToken?
            if ((_softwareUpdateInfo != null) && !string.IsNullOrEmpty(AccessToken))
            {
                var localUpdateInfo = _softwareUpdateInfo;

                // Clear out the cached update info. This prevents this update from being
                // retried should it show up in the shadow twice.
                _softwareUpdateInfo = null;

                await ExecuteSoftwareUpdate(localUpdateInfo).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// At most one update runs at a time; a second request is logged and dropped, not queued.
        /// The finally releases the slot even when Execute throws.
        /// </summary>
        private async Task ExecuteSoftwareUpdate(SoftwareUpdateInfo info)
        {
            if (TryCreateSoftwareUpdate(info, out var softwareUpdate))
            {
                try
                {
                    var packageDirectory = await softwareUpdate.Execute().ConfigureAwait(false);
                    // A null directory means there is nothing to install, so the event is skipped
                    // and no status is sent from here.
                    if (packageDirectory != null)
                    {
                        var e = new SoftwareUpdateEventArgs(info, packageDirectory);

                        // Give the event handler a chance to react to this news.
                        OnSoftwareUpdateReceived(e);

                        if (e.Cancel)
                        {
                            var msg = "Software update canceled by event handler.";
                            // Logged before the reason is appended, so the admin log shows the
                            // generic text only.
                            Logging.LogAdmin(msg);

                            if (!string.IsNullOrEmpty(e.CancelReason))
                            {
                                msg = msg + " " + e.CancelReason;
                            }

                            // The returned task is not awaited; a publish failure here is neither
                            // observed nor blocks cleanup.
                            SendSoftwareUpdateStatus(SoftwareUpdateStatus.Failed, msg, info.EventId);

                            // The downloaded package is removed only on cancel. When not canceled,
                            // the directory is left for whoever handles the event.
                            SoftwareUpdate.DeletePackageDirectory(packageDirectory);
                        }
                    }
                }
                finally
                {
                    // It's done - along with the SoftwareUpdate instance.
                    DisposeSoftwareUpdate();
                }
            }
        }

        private bool TryCreateSoftwareUpdate(SoftwareUpdateInfo info, out SoftwareUpdate result)
        {
            lock (_lock)
            {
                if (_softwareUpdate != null)
                {
                    // We already have one in-progress; they should be serialized, so this
                    // is an error.
                    Logging.Logger.Error("Unable to perform software update for event ID " + info.EventId + "; an update is already in progress.");
                    result = null;
                }
                else
                {
                    // Captures AccessToken at creation; a token that arrives later does not reach
                    // an update already running.
                    result = _softwareUpdate = new SoftwareUpdate(CompanyId, DeviceId, info, AccessToken, this, _httpClientFactory);
                }
            }

            // False only when another update already owns the slot.
            return (result != null);
        }

        internal void RaiseShadowUpdateDelta(ShadowUpdateDeltaEventArgs args) => OnShadowUpdateDelta(args);

        /// <summary>
        /// Raised upon receiving a shadow update delta message for the corresponding device.
        /// </summary>
        public event EventHandler<ShadowUpdateDeltaEventArgs> ShadowUpdateDelta;

        protected virtual void OnShadowUpdateDelta(ShadowUpdateDeltaEventArgs e)
        {
            ShadowUpdateDelta?.Invoke(this, e);
        }

        private async Task HandleCompanyMessage(CompanyMessage message)
        {
            try
            {
                // An empty or non-JSON body throws here and is logged by the catch below. Nothing
                // is raised for it.
                var jbody = System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.JsonElement>(message.Body, (System.Text.Json.JsonSerializerOptions)null);

                LogCompanyMessage(message, jbody);

                // Token is checked first, so a body matching both token and deployment shapes is
                // handled as a token.
                if (TokenMessage.Match(jbody))
                {
                    await HandleTokenMessage(jbody).ConfigureAwait(false);
                }
                else if (DeploymentMessage.Match(jbody))
                {
                    var deploymentMessage = DeploymentMessage.FromJObject(jbody);

                    OnDeploymentUpdateReceived(FieldEventArgs.Create(deploymentMessage));
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("CloudClient: Error parsing company message.", ex);
            }
        }

        /// <summary>
        /// Token bodies are never written to the log, even at debug level. Any other message type
        /// is logged in full.
        /// </summary>
        private static void LogCompanyMessage(CompanyMessage message, System.Text.Json.JsonElement jbody)
        {
            if (Logging.IsDebugEnabled)
            {
                var sb = new StringBuilder();

                if (TokenMessage.Match(jbody))
                {
                    sb.Append($"Company message received: CompanyID={message.CompanyId} Body={{Token message body redacted}}");
                }
                else
                {
                    sb.AppendLine($"Company message received: CompanyID={message.CompanyId} Body:");
                    sb.Append(message.Body);
                }

                Logging.Logger.Debug(sb.ToString());
            }
        }

        /// <summary>
        /// Obtains the access token, if any, provided by the SignFX cloud.
        /// </summary>
        public string AccessToken { get; private set; }

        /// <summary>
        /// The token is stored before TokenReceived is raised, so handlers reading AccessToken see
        /// the new value.
        /// </summary>
        private async Task HandleTokenMessage(System.Text.Json.JsonElement jbody)
        {
            var msg = TokenMessage.FromJson(jbody);

            // Save the access token - we'll need it to work with the cloud at times.
            AccessToken = msg.Token;

            OnTokenReceived(FieldEventArgs.Create(msg));

            // We might have a software update that's been held up by obtaining the access token,
            // so check for that here.
            await CheckForPendingSoftwareUpdate().ConfigureAwait(false);
        }

        private async Task HandleDeviceMessage(DeviceMessage message)
        {
            try
            {
                var jbody = System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.JsonElement>(message.Body, (System.Text.Json.JsonSerializerOptions)null);

                LogDeviceMessage(message, jbody);

                // The order of these checks decides which handler wins when a body matches more
                // than one shape. A body matching none is dropped silently.
                if (TokenMessage.Match(jbody))
                {
                    await HandleTokenMessage(jbody).ConfigureAwait(false);
                }
                else if (StatusMessage.Match(jbody))
                {
                    FieldEventArgs<StatusMessage> fargs = FieldEventArgs.Create(StatusMessage.FromJson(jbody));
                    OnStatusReceived(fargs);
                }
                else if (ScreenshotMessage.Match(jbody))
                {
                    OnScreenshotRequestReceived(FieldEventArgs.Create(ScreenshotMessage.FromJson(jbody)));
                }
                else if (PlayerCommandMessage.Match(jbody))
                {
                    // Execute is not awaited; the command handler's result does not feed back into
                    // this method.
                    new CloudCommandHandler(PlayerCommandMessage.FromJson(jbody), this).Execute();
                }
                else if (LogMessage.Match(jbody))
                {
                    OnLogRequestReceived(FieldEventArgs.Create(LogMessage.FromJson(jbody)));
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("CloudClient: Error parsing device message.", ex);
            }
        }

        private static void LogDeviceMessage(DeviceMessage message, System.Text.Json.JsonElement jbody)
        {
            if (Logging.IsDebugEnabled)
            {
                var sb = new StringBuilder();

                if (TokenMessage.Match(jbody))
                {
                    sb.Append($"Device message received: CompanyID={message.CompanyId} DeviceID={message.DeviceId} Body={{Token message body redacted}}");
                }
                else
                {
                    sb.AppendLine($"Device message received: CompanyID={message.CompanyId} DeviceID={message.DeviceId} Body:");
                    sb.Append(message.Body);
                }

                Logging.Logger.Debug(sb.ToString());
            }
        }

        private static void HandleUnknownMessage(byte[] message, string topic)
        {
            if (Logging.IsDebugEnabled)
            {
                var contents = Encoding.UTF8.GetString(message);
                Logging.Logger.Debug("Unknown message received: " + topic + ": " + contents);
            }
        }

        //
        // Publish methods.
        //

        /// <summary>
        /// Publishes a shadow request for updates for the corresponding device.
        /// </summary>
        /// <returns>A <see cref="Task"/> that represents the operation.</returns>
        public Task GetShadow()
        {
            // A null payload is serialized as the message body for a shadow get.
            return Publish(ShadowGetTopic, null);
        }

        /// <summary>
        /// Updates the reported state in the shadow of the corresponding device.
        /// </summary>
        /// <param name="reported">The reported values.</param>
        /// <returns>A <see cref="Task"/> that represents the operation.</returns>
        public Task UpdateShadow(object reported)
        {
            // Produces {"state":{"reported":...}}; desired is left untouched, unlike
            // UpdateShadowAndClearDesired.
            return Publish(ShadowUpdateTopic, new
            {
                state = new
                {
                    reported
                }
            });
        }

        /// <summary>
        /// Reports the player's "connected" status to the SignFX cloud.
        /// </summary>
        /// <returns>A <see cref="Task"/> that represents the operation.</returns>
        public Task NotifyPlayerStarted()
        {
            return Publish(DeviceStateTopic, new
            {
                DeviceId = DeviceId,
                Status = "connected",
                Connected = true,
                When = DateTime.UtcNow
            });
        }

        /// <summary>
        /// Reports the player's "disconnected" status to the SignFX cloud.
        /// </summary>
        /// <returns>A <see cref="Task"/> that represents the operation.</returns>
        public Task NotifyPlayerStopped(int reason)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("CloudClient.NotifyPlayerStopped 6/6 " + reason);
            }

            return Publish(DeviceStateTopic, new
            {
                DeviceId = DeviceId,
                Status = "disconnected",
                Connected = false,
                Code = reason,
                When = DateTime.UtcNow
            });
        }

        /// <summary>
        /// Requests a token from the SignFX cloud.
        /// </summary>
        /// <returns>A <see cref="Task"/> that represents the operation.</returns>
        public Task RequestToken()
        {
            return Publish(RequestTopic, new
            {
                Request = "token",
                DeviceId = DeviceId,
                CompanyId = CompanyId
            });
        }

        /// <summary>
        /// Requests that the device upload its logs to the SignFX cloud.
        /// </summary>
        /// <returns>A <see cref="Task"/> that represents the operation.</returns>
        public Task RequestLogUpload()
        {
            // Unix seconds, e.g. 2024-01-01T00:00:00Z gives 1704067168... [corrected] 1704067200,
            // so the destination becomes PlayerLogs_1704067200.zip.
            long timestamp = (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            string dest = $"PlayerLogs_{timestamp}.zip";

            return Publish(LogsTopic, new
            {
                DeviceId = DeviceId,
                CompanyId = CompanyId,
                OS = "windows",
                Destination = dest
            });
        }

        /// <summary>
        /// Does what it says on the tin.
        /// </summary>
        /// <param name="message">The player command to publish to the named devices.</param>
        /// <param name="deviceNames">The names of the destination devices - co-located in the same company as this device.</param>
        /// <returns>A <see cref="Task"/> that represents the operation.</returns>
        public Task PublishCommand(PlayerCommandMessage message, IEnumerable<string> deviceNames)
        {
            // deviceNames is enumerated right away by ToArray, so a lazy sequence is read once,
            // before publishing.
            return Publish(PlayerToPlayerTopic,
                new
                {
                    DeviceId = DeviceId,
                    CompanyId = CompanyId,
                    command = "playerCommandByName",
                    subCommand = message.CommandName,
                    eventId = message.EventId,
                    requestId = message.RequestId,
                    @params = message.Attributes,
                    deviceNames = deviceNames.ToArray()
                });
        }

        /// <summary>
        /// Sends a set of player attributes to the SignFX cloud.
        /// </summary>
        /// <param name="attributes">The attributes to send.</param>
        /// <returns>A <see cref="Task"/> that represents the operation.</returns>
        public Task SendAttributes(PlayerAttributes attributes)
        {
            return Publish(AttributesTopic, new
            {
                DeviceId = DeviceId,
                Content = PlayerAttributesContent(attributes)
            });
        }

        /// <summary>
        /// Adapters are keyed by NIC name. Two NICs with the same name make ToDictionary throw, and
        /// nothing is sent.
        /// </summary>
        internal static IDictionary<string, object> PlayerAttributesContent(PlayerAttributes attributes)
        {
            return new Dictionary<string, object>
            {
                { "makeModel", attributes.MakeModel },
                { "os", attributes.OperatingSystem },
                { "playerType", attributes.PlayerType },
                { "playerVersion", attributes.PlayerVersion },
                { "serialNumber", attributes.SerialNumber },
                {
                    "adapters",
                    attributes.NicInfos.ToDictionary(
                        nic => nic.Name,
                        nic => new Dictionary<string, string>
                        {
                            { "description", nic.Description },
                            { "macAddress", nic.MacAddress },
                            { "ipv4", nic.IPv4Address },
                            { "ipv6", nic.IPv6Address },
                            { "ipv6LinkLocal", nic.LinkLocalIPv6Address }
                        })
                }
            };
        }

        /// <summary>
        /// Send a command status indicator to the SignFX cloud.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <param name="message">The message.</param>
        /// <param name="requestId">The request ID.</param>
        /// <param name="eventId">The event ID.</param>
        /// <param name="command">The original command.</param>
        /// <returns>A <see cref="Task"/> that represents the operation.</returns>
        public Task SendCommandStatus(string status, string message, string requestId, string eventId, string command)
        {
            return Publish(CommandTopic, new
            {
                requestId = requestId,
                eventId = eventId,
                deviceId = DeviceId,
                companyId = CompanyId,
                info = message,
                status = status,
                command = command
            });
        }

        /// <summary>
        /// Any value outside the three handled cases throws. That happens while the payload is
        /// built, before anything is published.
        /// </summary>
        private static string StatusText(SoftwareUpdateStatus status)
        {
            switch (status)
            {
                case SoftwareUpdateStatus.InProgress:
                    return "IN_PROGRESS";

                case SoftwareUpdateStatus.Failed:
                    return "FAILED";

                case SoftwareUpdateStatus.Success:
                    return "SUCCESS";

                default:
                    throw new ArgumentException($"Unknown {nameof(SoftwareUpdateStatus)} value: {status}");
            }
        }

        /// <summary>
        /// Send a software update status indicator to the SignFX cloud.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <param name="message">The message.</param>
        /// <param name="eventId">The event ID.</param>
        /// <returns>A <see cref="Task"/> that represents the operation.</returns>
        public Task SendSoftwareUpdateStatus(SoftwareUpdateStatus status, string message, string eventId)
        {
            return Publish(CommandTopic, new
            {
                eventId = eventId,
                deviceId = DeviceId,
                companyId = CompanyId,
                info = message,
                state = StatusText(status),
                command = "softwareUpdate"
            });
        }

        //
        // IDisposable implementation.
        //

        /// <summary>
        /// Indicates whether the instance is disposed (and therefore unusable).
        /// </summary>
        public bool IsDisposed { get; private set; }

        // Finalizer.
        ~CloudClient()
        {
            Dispose(false);
        }

        // Public implementation of Dispose pattern callable by consumers.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            // Finalizer calls pass false and do nothing, so an undisposed instance never
            // disconnects its client from the finalizer thread.
            if (disposing && !IsDisposed)
            {
                // Set first so a second Dispose call is a no-op.
                IsDisposed = true;
                DisposeSoftwareUpdate();
                DisposeMqttClient();
            }
        }

        private void DisposeSoftwareUpdate()
        {
            SoftwareUpdate softwareUpdate;
            lock (_lock)
            {
                softwareUpdate = _softwareUpdate;
                _softwareUpdate = null;
            }

            // Safe to call outside the lock.
            softwareUpdate?.Dispose();
        }

        private void DisposeMqttClient()
        {
            IMqttClient mqttClient;
            lock (_lock)
            {
                mqttClient = _mqttClient;
                // Cleared under the lock before unhooking, so later Publish calls fail fast with
                // InvalidOperationException.
                _mqttClient = null;
            }

            if (mqttClient != null)
            {
                // Handlers are removed before Disconnect, so this planned disconnection raises no
                // Disconnected event.
                mqttClient.Disconnected -= MqttClient_Disconnected;
                mqttClient.MessageReceived -= MqttClient_MessageReceived;

                if (mqttClient.IsConnected)
                {
                    Logging.Logger.Info("Disconnecting MQTT client.");
                    mqttClient.Disconnect();
                }
                else
                {
                    Logging.Logger.Info("MQTT client not connected. Bypassing disconnection.");
                }
            }
        }

        private void AssertNotDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("CloudClient");
            }
        }

        // =============================================================
        // MQTT EVENTS. 
        // =============================================================
        // Mostly visibility-mapping to the private (internal) mqttClient.
        // =============================================================

        private void MqttClient_Disconnected(object sender, EventArgs e)
        {
            bool sendNotification;
            lock (_lock)
            {
                // Events from a replaced or already-disposed client are ignored, as are drops
                // before the connection was ever fully opened.
                sendNotification = (sender == _mqttClient)
                    && _isMqttConnected;
            }

            // Sending this notification even if we did not previously notify that
            // we have transitioned to disconnected state would not be a bug or
            // make the API unusable, but it would be hard to explain in documentation,
            // so we avoid it here.
            if (sendNotification)
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("MqttClient connection closed.");
                }

                OnDisconnected(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised when this CloudClient's connection to the SignFX cloud is closed.
        /// </summary>
        public event EventHandler Disconnected;

        protected virtual void OnDisconnected(EventArgs e)
        {
            Disconnected?.Invoke(this, e);
        }

        /// <summary>
        /// Raised when a new online device access token has been obtained from the SignFX cloud.
        /// </summary>
        public event EventHandler<FieldEventArgs<TokenMessage>> TokenReceived;

        protected virtual void OnTokenReceived(FieldEventArgs<TokenMessage> e)
        {
            TokenReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Raised when a new deployment is available from the SignFX cloud.
        /// </summary>
        public event EventHandler<FieldEventArgs<DeploymentMessage>> DeploymentUpdateReceived;

        protected virtual void OnDeploymentUpdateReceived(FieldEventArgs<DeploymentMessage> e)
        {
            DeploymentUpdateReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Raised just before a new software update is about to be installed on the device.
        /// </summary>
        public event EventHandler<SoftwareUpdateEventArgs> SoftwareUpdateReceived;

        protected virtual void OnSoftwareUpdateReceived(SoftwareUpdateEventArgs e)
        {
            SoftwareUpdateReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Raised when a status-request message is received from the SignFX cloud.
        /// </summary>
        public event EventHandler<FieldEventArgs<StatusMessage>> StatusReceived;

        protected virtual void OnStatusReceived(FieldEventArgs<StatusMessage> e)
        {
            StatusReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Raised when a screenshot request is received from the SignFX cloud.
        /// </summary>
        public event EventHandler<FieldEventArgs<ScreenshotMessage>> ScreenshotRequestReceived;

        protected virtual void OnScreenshotRequestReceived(FieldEventArgs<ScreenshotMessage> e)
        {
            ScreenshotRequestReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Raised when a log-upload-request is received from the SignFX cloud.
        /// </summary>
        public event EventHandler<FieldEventArgs<LogMessage>> LogRequestReceived;

        protected virtual void OnLogRequestReceived(FieldEventArgs<LogMessage> e)
        {
            LogRequestReceived?.Invoke(this, e);
        }

        //
        // Utility methods.
        //

        /// <summary>
        /// Uploads a screen-shot to the SignFX cloud.
        /// </summary>
        /// <param name="message">The screen-shot request message from the SignFX cloud.</param>
        /// <param name="screenshotStream">The stream with the screen-shot content.</param>
        /// <param name="fileName">The desired file name of the screen-shot on the SignFX cloud. Note: This must include the proper file extension for the image format.</param>
        /// <returns>A <see cref="Task"/> that represents the operation. Note: The Task will be faulted if there is any error in communicating with the cloud.</returns>
        public Task UploadScreenshot(ScreenshotMessage message, Stream screenshotStream, string fileName)
        {
            var worker = new CloudScreenshotUploader(httpClient: _httpClientFactory.GetHttpClient(Settings.EffectiveBaseUrl));

            return worker.ExecuteAsync(message, screenshotStream, fileName);
        }

        /// <summary>
        /// Uploads device logs to the SignFX cloud.
        /// </summary>
        /// <param name="message">The log upload request from the SignFX cloud.</param>
        /// <param name="filePaths">The paths to the log files to upload.</param>
        /// <returns>A <see cref="Task"/> that represents the operation. Note: The Task will be faulted if there is any error in communicating with the cloud.</returns>
        public Task UploadLogs(LogMessage message, IEnumerable<string> filePaths)
        {
            var worker = new CloudLogUploader(httpClient: _httpClientFactory.GetHttpClient(Settings.EffectiveBaseUrl));

            return worker.ExecuteAsync(message, filePaths);
        }

        /// <summary> Downloads deployment from cloud. </summary>
        /// <param name="deploymentId"> Identifier for the deployment. </param>
        /// <param name="version"> The version. </param>
        /// <param name="accessToken"> The access token. </param>
        /// <returns> A Task&lt;CloudDeploymentInfo&gt; </returns>
        public async Task<CloudDeploymentInfo> DownloadDeploymentAsync(string deploymentId, string version, string accessToken)
        {
            var w = new DeploymentDownloader(
                    Settings.EffectiveBaseUrl,
                    _httpClientFactory
                    );

            var packageDirectory = await w
                .ExecuteAsync(
                    channelId: deploymentId,
                    version: version,
                    cloudCompanyId: _iotClientConfig.CompanyId,
                    accessToken: accessToken,
                    deviceId: _iotClientConfig.DeviceId)
                .ConfigureAwait(false);

            return new CloudDeploymentInfo(packageDirectory);
        }

        /// <summary> Download deployment asynchronous. </summary>
        /// <param name="signedUrl"> The signed URL. </param>
        /// <returns> A Task&lt;string&gt; </returns>
        public Task<string> DownloadDeploymentAsync(string signedUrl)
        {
            var w = new DeploymentDownloader(
                    Settings.EffectiveBaseUrl,
                    _httpClientFactory
                    );

            // The downloader's task is returned as is, not awaited, so its faults surface to the
            // caller.
            var packageDirectory = w
                .ExecuteAsync(
                    signedUrl: signedUrl);

            return packageDirectory;
        }

        /// <summary> Fetches the labels listed as applied to this device in the cloud.</summary>
        /// <param name="tokenContainer"> Container for token information.</param>
        /// <returns> The labels for device. </returns>
        public async Task<IDictionary<string, string>> GetLabelsForDevice(IAccessTokenContainer tokenContainer)
        {
            // CompanyId must parse as a GUID; otherwise the Guid constructor throws before any
            // request is made.
            var worker = CloudClientFactory.CreateLabelsClient(Settings.EffectiveBaseUrlHostOnly, tokenContainer, new Guid(CompanyId));

            var result = await worker.GetLabelsForDevice(_iotClientConfig.DeviceId, CancellationToken.None).ConfigureAwait(false);

            return result;
        }

        /// <summary> Gets player device status from the cloud. </summary>
        /// <returns> The status. </returns>
        public async Task<DeviceStatus> GetStatus()
        {
            var httpClient = _httpClientFactory.GetHttpClient(Settings.EffectiveBaseUrl);

            // This appends straight onto EffectiveBaseUrl, so the base URL is expected to end with
            // a slash.
            string resource = Settings.EffectiveBaseUrl + $"v1/companies/{CompanyId}/devices/{DeviceId}/status";

            var responseMessage = await httpClient.GetAsync(resource).ConfigureAwait(false);

            var jresult = await CloudUtils.HandleJsonElementResponseAsync(responseMessage).ConfigureAwait(false);

            var status = JsonUtil.GetNonEmptyString(jresult, "status");

            // Matching ignores case; any other value, e.g. "suspended", throws rather than mapping
            // to a default.
            return (status.ToLowerInvariant()) switch
            {
                "activated" => DeviceStatus.Activated,
                "deleted" => DeviceStatus.Deleted,
                "pending" => DeviceStatus.Pending,
                _ => throw new Exception($"GetStatus: Unknown status value \"{status}\".")
            };
        }

        //
        // Shadow utility methods.
        //

        /// <summary>
        /// Updates the shadow with the specified reported and clear any current desired settings.
        /// </summary>
        /// <param name="reported">The reported settings.</param>
        /// <returns>A <see cref="Task"/> that represents the operation.</returns>
        internal Task UpdateShadowAndClearDesired(IDictionary<string, object> reported)
            => Publish(ShadowUpdateTopic, new
            {
                state = new
                {
                    reported,
                    desired = (object)null
                }
            });

        /// <summary>
        /// Throws synchronously if there is no client yet or it was disposed. The exception is
        /// thrown, not returned as a faulted task.
        /// </summary>
        private Task Publish(MqttTopic topic, object message)
            => DemandMqttClient()
            .Publish(topic.ToString(), JsonUtil.SerializeObject(message));

        private IMqttClient DemandMqttClient()
        {
            IMqttClient result;

            lock (_lock)
            {
                result = _mqttClient;
            }

            if (result == null)
            {
                throw new InvalidOperationException("CloudClient: _mqttClient is null.");
            }

            return result;
        }
    }
}
