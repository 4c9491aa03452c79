/*
 * Connects a cloud client's MQTT session in a retry loop that ends on success, cancellation,
 * cloud-side deactivation or a configured timeout. ExecuteAsync marks the instance as executing,
 * runs ConnectWithRetry and logs the outcome. On each pass the retry strategy hands out an attempt
 * that may first query the cloud's device status, may then wait a delay, and then tries the
 * connection. Cancel only sets a flag that is read at the start of a connection attempt or a
 * status query, so a running delay or connect call still finishes first.
 */
using ZALVATRO.CloudClient;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace ZALVATRO.DeviceManagement;

/// <summary>
/// Wrapper for CloudClient.Connect that keeps retrying until connection succeeds or it is canceled.
/// </summary>
internal class CloudClientConnector {
    private readonly CloudClient _client;
    private readonly CloudClientConnectionRetryStrategy _retryStrategy;
    /// <summary>
    /// Set after the first connection failure is logged with its exception object. Later failures
    /// log only the message unless debug logging is on.
    /// </summary>
    private bool _hasLoggedConnectionException;

    public CloudClientConnector(CloudClient client, CloudClientConnectionRetryStrategy retryStrategy) {
        _client = client ?? throw new ArgumentNullException(nameof(client));
        _retryStrategy = retryStrategy ?? throw new ArgumentNullException(nameof(retryStrategy));
    }

    private bool IsCanceled { get; set; }

    /// <summary>
    /// Stops the connection-retry loop. Multiple calls take no further effect.
    /// </summary>
    public void Cancel() {
        IsCanceled = true;
    }

    /// <summary>
    /// Determines whether the instance is executing or not.
    /// </summary>
    /// <remarks>
    /// Instances can only be used once. Allowing their methods to be called while they are in an executing state can be
    /// problematic and lead to undefined behavior.
    /// </remarks>
    public bool IsExecuting { get; private set; }

    /// <summary>
    /// IsExecuting is reset in the finally block, so it returns to false even when the retry loop
    /// or the retry strategy throws.
    /// </summary>
    public async Task<CloudClientConnectionResult> ExecuteAsync() {
        IsExecuting = true;

        try {
            CloudClientConnectionResult result = await ConnectWithRetry().ConfigureAwait(false);

            if (Logging.IsDebugEnabled) {
                if (result == CloudClientConnectionResult.Deactivated) {
                    Logging.Logger.Debug("Cloud indicates deactivation.");
                } else if (result == CloudClientConnectionResult.Timeout) {
                    Logging.Logger.Debug("CloudClientConnector timed out.");
                }
            }

            return result;
        } finally {
            IsExecuting = false;
        }
    }

    /// <summary>
    /// The timeout is checked before the delay, after the delay and after a failed connect, so a
    /// long delay or a slow connect cannot add a full extra pass past the deadline. Each break
    /// skips EndAttempt, so the strategy only hears about attempts that reach the end of a pass. A
    /// Success or Canceled from Connect is reported to it as a completed attempt.
    /// </summary>
    private async Task<CloudClientConnectionResult> ConnectWithRetry() {
        DateTimeOffset startTime = DateTimeOffset.UtcNow;
        CloudClientConnectionResult? connectionResult;

        do {
            CloudClientConnectionAttempt attempt = _retryStrategy.BeginAttempt();

            if (attempt.ShouldCheckDeviceStatus) {
                connectionResult = await GetConnectionResultFromDeviceStatus().ConfigureAwait(false);

                // Null means the device is active or pending, or the status query failed, so the
                // pass goes on to a normal connect. Canceled or Deactivated ends the loop.
                if (connectionResult is not null) {
                    break;
                }
            }

            if (IsTimedOut(startTime)) {
                connectionResult = CloudClientConnectionResult.Timeout;
                break;
            }

            if (attempt.Delay > TimeSpan.Zero) {
                await Task.Delay(attempt.Delay).ConfigureAwait(false);

                if (IsTimedOut(startTime)) {
                    connectionResult = CloudClientConnectionResult.Timeout;
                    break;
                }
            }

            connectionResult = await Connect().ConfigureAwait(false);

            // Without this check, a failed connect after the deadline would call EndAttempt and
            // start another pass.
            if (connectionResult is null && IsTimedOut(startTime)) {
                connectionResult = CloudClientConnectionResult.Timeout;
                break;
            }

            _retryStrategy.EndAttempt(attempt, connectionResult is not null);
        } while (connectionResult is null);

        return connectionResult.Value;
    }

    /// <summary>
    /// A zero or negative ConnectionTimeout disables the timeout. With 30 seconds the comparison is
    /// strict, so exactly 30 seconds elapsed is false and 30.001 seconds is true.
    /// </summary>
    private bool IsTimedOut(DateTimeOffset startTime) {
        TimeSpan timeout = Settings.ConnectionTimeout;
        return timeout > TimeSpan.Zero && DateTimeOffset.UtcNow - startTime > timeout;
    }

    private async Task<CloudClientConnectionResult?> Connect() {
        if (Logging.IsDebugEnabled) {
            Logging.Logger.Debug("Connecting cloud client...");
        }

        try {  
            if (IsCanceled) {
                if (Logging.IsDebugEnabled) {
                    Logging.Logger.Debug("Cloud connection operation canceled.");
                }
                
                return CloudClientConnectionResult.Canceled;
            }

            await _client.ConnectMqtt().ConfigureAwait(false);

            if (Logging.IsDebugEnabled) {
                Logging.Logger.Debug("Cloud connection operation succeeded.");
            }

            return CloudClientConnectionResult.Success;
        } catch (Exception ex) {
            LogConnectionException(ex);
            return null;
        }
    }

    private void LogConnectionException(Exception ex) {
        string message = ConnectionExceptionMessage(ex);

        if (Logging.IsDebugEnabled || !_hasLoggedConnectionException) {
#pragma warning disable CA2254
            Logging.Logger.Error(message, ex);
#pragma warning restore CA2254
            _hasLoggedConnectionException = true;
        } else {
#pragma warning disable CA2254
            Logging.Logger.Error(message);
#pragma warning restore CA2254
        }
    }

    /// <summary>
    /// Starts from the exception message. For CloudClientConnectionException only, it adds the
    /// WebExceptionStatus and the messages one and two levels below it. For a cex wrapping an
    /// IOException that wraps a SocketException, both the IOException and SocketException messages
    /// are appended.
    /// </summary>
    private string ConnectionExceptionMessage(Exception ex) {
        StringBuilder sb = new("Error connecting cloud client: ");
        sb.Append(ex.Message);

        if (ex is CloudClientConnectionException cex) {
            if (cex.MaybeWebExceptionStatus is {} wes) {
                sb.Append("-- WebExceptionStatus: ");
                sb.Append(wes);
            }

            AppendInnerExceptionMessage(sb, cex);
            AppendInnerExceptionMessage(sb, cex.InnerException);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Appends the message of ex's inner exception, not of ex itself. It adds nothing when either
    /// is null or the message is empty.
    /// </summary>
    private static void AppendInnerExceptionMessage(StringBuilder sb, Exception? ex) {
        string? message = ex?.InnerException?.Message;

        if (!String.IsNullOrEmpty(message)) {
            sb.Append(" -- ");
            sb.Append(message);
        }
    }

    /// <summary>
    /// Deleted ends the loop as Deactivated and Canceled as Canceled. ActiveOrPending and Error
    /// both give null, so a failed status query never stops the retries.
    /// </summary>
    private async Task<CloudClientConnectionResult?> GetConnectionResultFromDeviceStatus() {
        if (Logging.IsDebugEnabled) {
            Logging.Logger.Debug("Too many connection failures. Checking cloud for deactivation...");
        }
        
        DeviceStatusOperationResult result = await GetDeviceStatus().ConfigureAwait(false);

        return result switch {
            DeviceStatusOperationResult.Canceled => CloudClientConnectionResult.Canceled,
            DeviceStatusOperationResult.Deleted => CloudClientConnectionResult.Deactivated,
            DeviceStatusOperationResult.ActiveOrPending => null,
            DeviceStatusOperationResult.Error => null,
            _ =>
                throw new InvalidOperationException(
                    $"Unexpected {nameof(DeviceStatusOperationResult)} value: {result}")
        };
    }

    /// <summary>
    /// The throw for an unrecognized DeviceStatus is inside the try, so it is caught like any other
    /// failure, logged and returned as Error. An HttpRequestException wrapping a WebException adds
    /// that WebException's status to the log message.
    /// </summary>
    private async Task<DeviceStatusOperationResult> GetDeviceStatus() {
        try {
            if (IsCanceled) {
                return DeviceStatusOperationResult.Canceled;
            }

            DeviceStatus status = await _client.GetStatus().ConfigureAwait(false);

            return status switch {
                DeviceStatus.Activated or DeviceStatus.Pending => DeviceStatusOperationResult.ActiveOrPending,
                DeviceStatus.Deleted => DeviceStatusOperationResult.Deleted,
                _ => throw new InvalidOperationException($"Unexpected {nameof(DeviceStatus)} value: {status}")
            };
        } catch (Exception ex) {
            string message = "CloudClientConnector: Error retrieving device activation status.";

            if (ex is HttpRequestException) {
                if (ex.InnerException is WebException wex) {
                    message += " WebExceptionStatus: " + wex.Status;
                }
            }

            Logging.Logger.Error(message, ex);
            return DeviceStatusOperationResult.Error;
        }
    }

    private enum DeviceStatusOperationResult {
        ActiveOrPending,
        Deleted,
        Canceled,
        Error
    }
}
