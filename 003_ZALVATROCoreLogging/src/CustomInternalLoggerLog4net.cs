/*
 * Internal-logger hook for the Logz.io shipper: exceptions go to log4net's internal debug log, and
 * calls reach the wrapped logger only when the shipper's Debug option is on.
 */
using System;
using Logzio.DotNet.Core.InternalLogger;
using Logzio.DotNet.Core.Shipping;
using Logzio.DotNet.Log4net;
using log4net.Util;

namespace ZALVATRO.CoreLogging;

public class CustomInternalLoggerLog4net : IInternalLogger
{
    private readonly ShipperOptions _shipperOptions;
    private readonly IInternalLogger _internalLogger;

    public CustomInternalLoggerLog4net(ShipperOptions shipperOptions, IInternalLogger internalLogger)
    {
        _shipperOptions = shipperOptions;
        _internalLogger = internalLogger;
    }

    public void Log(Exception? ex, string? message, params object?[] args)
    {
        if (ex != null)
        {
            // With no args the message is logged verbatim, so braces in it are not parsed as
            // placeholders.
            string messageToLog = (args == null || (args is { Length: 0 }))
                ? message
                : string.Format(message, args);

            LogLog.Debug(typeof(LogzioAppender), messageToLog, ex);
        }

        if (!_shipperOptions.Debug)
        {
            return;
        }

        // The null-conditional call lets the class be built without an inner logger.
        _internalLogger?.Log(ex, message, args);
    }
}
