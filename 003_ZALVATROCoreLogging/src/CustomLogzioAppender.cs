using System.Collections.Generic;
using log4net.Core;
using Logzio.DotNet.Log4net;

namespace ZALVATRO.CoreLogging;

/// <summary>
/// Logz.io appender that tags each entry with the application name, environment id and correlation id,
/// and passes the shipper's internal messages on to log4net's diagnostic log.
/// </summary>
public class CustomLogzioAppender : LogzioAppender
{
    private readonly string _appName;
    private readonly string _envId;

    public CustomLogzioAppender(string appName, string envId)
    {
        _appName = appName;
        _envId = envId;
        InternalLogger = new CustomInternalLoggerLog4net(ShipperOptions, InternalLogger);
    }

    protected override void ExtendValues(LoggingEvent loggingEvent, IDictionary<string, object> values)
    {
        base.ExtendValues(loggingEvent, values);
        if (!string.IsNullOrEmpty(_appName))
            values["appName"] = _appName;
        if (!string.IsNullOrEmpty(_envId))
            values["envId"] = _envId;
        // Set by LoggingProvider/LogAdapter on the logical thread before each entry.
        var correlationId = loggingEvent.LookupProperty("correlationId");
        if (correlationId != null)
            values["correlationId"] = correlationId.ToString();
    }
}
