using System.Collections.Generic;
using System.Text;
using ZalvaTro.Base;

namespace ZalvaTro.GenericMonitorControl
{
    /// <summary>
    /// Writes one log entry for the last set or query attempt on a display: the outcome, the bytes
    /// sent and received, and the error messages. A failed attempt logs as Error, a successful one
    /// as Debug; maxLogLevel caps the level used.
    /// </summary>
    public class SetAttemptsLogger
    {
        private readonly GenericMonitorControlConfig _config;

        public SetAttemptsLogger(GenericMonitorControlConfig config)
        {
            _config = config;
        }

        public void LogSetOrQueryAttempts(string displayId, string settingName, string targetValue, SetOrQueryAttempt attempt, int attemptCount, LogLevel maxLogLevel = LogLevel.Error)
        {
            var level = attempt.Succeeded ? LogLevel.Debug : LogLevel.Error;
            if (level > maxLogLevel)
            {
                level = maxLogLevel;
            }

            var text = new StringBuilder();
            text.Append($"Display {displayId}, setting \"{settingName}\"");
            if (_config.SettingCommandMappings != null && _config.SettingCommandMappings.TryGetValue(settingName, out var commandName))
            {
                text.Append($" (command \"{commandName}\")");
            }
            text.Append($", target \"{targetValue}\": {(attempt.Succeeded ? "succeeded" : "failed")} after {attemptCount} attempt(s).");
            if (!string.IsNullOrEmpty(attempt.TargetValueApproximated) && attempt.TargetValueApproximated != targetValue)
            {
                text.Append($" Nearest value the display can hold: \"{attempt.TargetValueApproximated}\".");
            }
            AppendExchange(text, "Set", attempt.SetAndGetExchangePair.SetExchange);
            AppendExchange(text, "Query", attempt.SetAndGetExchangePair.GetExchange);
            foreach (var message in attempt.FailureMessages ?? new List<string>())
            {
                text.Append("\r\n  Failure: " + message);
            }
            foreach (var message in attempt.OtherErrorMessages ?? new List<string>())
            {
                text.Append("\r\n  Error: " + message);
            }
            Utilities.Log(text.ToString(), level);
        }

        private static void AppendExchange(StringBuilder text, string label, Exchange exchange)
        {
            if (string.IsNullOrEmpty(exchange.ByteStringToSend) && string.IsNullOrEmpty(exchange.ReceivedByteString))
            {
                return;
            }
            text.Append($"\r\n  {label}: sent \"{exchange.ByteStringToSend}\", received \"{exchange.ReceivedByteString}\"");
            if (exchange.SettingValuePairsReceived != null)
            {
                foreach (var pair in exchange.SettingValuePairsReceived)
                {
                    text.Append($", {pair.Key}={pair.Value}");
                }
            }
            text.Append($" (checksum {exchange.CheckSum.Check}, success {exchange.Success.Check})");
            foreach (var message in exchange.OtherErrorMessages ?? new List<string>())
            {
                text.Append("\r\n  " + label + " error: " + message.Trim());
            }
        }
    }
}
