// Stand-in for the Logz.io shipper library's log4net appender (not served by any registry). Each event becomes one
// JSON line handed to the Shipper stand-in, which writes it to a local file; the Logz.io service is never contacted.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using log4net.Appender;
using log4net.Core;
using Logzio.DotNet.Core.InternalLogger;
using Logzio.DotNet.Core.Shipping;

namespace Logzio.DotNet.Log4net
{
    public class LogzioAppender : AppenderSkeleton
    {
        private string _token;
        private string _type = "log4net";
        private string _listenerUrl;
        private bool _jsonKeysCamelCase;
        private bool _useStaticHttpClient;
        private bool _parseJsonMessage;
        private bool _addTraceContext;
        private Shipper _shipper;

        protected ShipperOptions ShipperOptions { get; } = new ShipperOptions();

        protected IInternalLogger InternalLogger { get; set; } = new TraceInternalLogger();

        /// <summary>The local file the shipper writes to, once options are activated.</summary>
        public string ShippedFilePath => _shipper?.TargetPath;

        public void AddToken(string token) { _token = token; }
        public void AddType(string type) { _type = type; }
        public void AddListenerUrl(string listenerUrl) { _listenerUrl = listenerUrl; }
        public void AddDebug(bool debug) { ShipperOptions.Debug = debug; }
        public void AddBufferSize(int bufferSize) { ShipperOptions.BufferSize = bufferSize; }
        public void AddBufferTimeout(TimeSpan timeout) { ShipperOptions.BufferTimeLimit = timeout; }
        public void AddRetriesMaxAttempts(int attempts) { ShipperOptions.RetriesMaxAttempts = attempts; }
        public void AddRetriesInterval(TimeSpan interval) { ShipperOptions.RetriesInterval = interval; }
        public void AddGzip(bool gzip) { ShipperOptions.Gzip = gzip; }
        public void JsonKeysCamelCase(bool camelCase) { _jsonKeysCamelCase = camelCase; }
        public void UseStaticHttpClient(bool useStatic) { _useStaticHttpClient = useStatic; }
        public void ParseJsonMessage(bool parse) { _parseJsonMessage = parse; }
        public void AddTraceContext(bool add) { _addTraceContext = add; }

        public override void ActivateOptions()
        {
            base.ActivateOptions();
            _shipper?.Dispose();
            _shipper = new Shipper(_listenerUrl, ShipperOptions, () => InternalLogger);
        }

        /// <summary>Lets a derived appender add its own fields to each entry.</summary>
        protected virtual void ExtendValues(LoggingEvent loggingEvent, IDictionary<string, object> values)
        {
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            var message = Layout != null ? RenderLoggingEvent(loggingEvent).TrimEnd('\r', '\n') : loggingEvent.RenderedMessage;
            var values = new Dictionary<string, object>
            {
                ["@timestamp"] = loggingEvent.TimeStamp.ToString("o", CultureInfo.InvariantCulture),
                ["logger"] = loggingEvent.LoggerName,
                ["level"] = loggingEvent.Level?.DisplayName,
                ["thread"] = loggingEvent.ThreadName,
                ["type"] = _type,
                ["message"] = _parseJsonMessage && LooksLikeJsonObject(message) ? new RawJson(message) : (object)message,
            };
            if (loggingEvent.ExceptionObject != null)
                values["exception"] = loggingEvent.ExceptionObject.ToString();
            ExtendValues(loggingEvent, values);
            _shipper.Ship(ToJson(values));
        }

        public override bool Flush(int millisecondsTimeout)
        {
            _shipper?.Flush();
            return true;
        }

        protected override void OnClose()
        {
            _shipper?.Dispose();
            base.OnClose();
        }

        private static bool LooksLikeJsonObject(string text)
        {
            var t = text?.Trim();
            return t != null && t.StartsWith("{") && t.EndsWith("}");
        }

        private string ToJson(IDictionary<string, object> values)
        {
            var sb = new StringBuilder("{");
            foreach (var pair in values)
            {
                if (sb.Length > 1)
                    sb.Append(',');
                var key = _jsonKeysCamelCase && pair.Key.Length > 0 && char.IsUpper(pair.Key[0])
                    ? char.ToLowerInvariant(pair.Key[0]) + pair.Key.Substring(1)
                    : pair.Key;
                AppendString(sb, key);
                sb.Append(':');
                if (pair.Value is RawJson raw)
                    sb.Append(raw.Text);
                else if (pair.Value == null)
                    sb.Append("null");
                else
                    AppendString(sb, Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
            }
            return sb.Append('}').ToString();
        }

        private static void AppendString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (var c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ')
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        private sealed class RawJson
        {
            public RawJson(string text) { Text = text.Trim(); }
            public string Text { get; }
        }
    }
}
