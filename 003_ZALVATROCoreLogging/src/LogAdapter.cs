/*
 * Every call forwards to the wrapped log4net logger, so log4net's configuration for that logger
 * decides whether a message is written and how it is formatted. Write turns a LogLevel value into
 * the matching method call. Admin has no method on log4net.ILog, so it goes through the underlying
 * ILogger with the level chosen at construction. The wrapped logger is also exposed internally for
 * code in this assembly that needs log4net directly.
 */
using System;
using log4net;
using log4net.Core;
using ZalvaTro.Base;

namespace ZALVATRO.CoreLogging
{
    /// <summary>
    /// Maps the ZalvaTro.Base logging interface onto a log4net logger, one method for each level and
    /// format overload.
    /// </summary>
    public class LogAdapter : ZalvaTro.Base.ILog
    {

        /// <summary>
        /// adminLevel can be any log4net Level, built-in or custom; only Admin uses it, while every
        /// other method relies on ILog's fixed levels.
        /// </summary>
        public LogAdapter(log4net.ILog log, Level adminLevel)
        {
            Log = log;
            AdminLevel = adminLevel;
        }

        Level AdminLevel { get; }

        log4net.ILog Log { get; }

        /// <summary>
        /// Each LogLevel maps to the method of the same name, using its exception overload, so a
        /// null ex logs just the message.
        /// </summary>
        public void Write(LogLevel level, string message, Exception ex)
        {
            switch (level)
            {
                case LogLevel.Error:
                    Error(message, ex);
                    break;
                case LogLevel.Warn:
                    Warn(message, ex);
                    break;
                case LogLevel.Debug:
                    Debug(message, ex);
                    break;
                case LogLevel.Info:
                    Info(message, ex);
                    break;
                case LogLevel.Fatal:
                    Fatal(message, ex);
                    break;
                case LogLevel.Admin:
                    Admin(message, ex);
                    break;
                // Any other value, including an integer cast to LogLevel, is logged at Debug
                // rather than thrown or skipped, so it still appears only when Debug is enabled.
                default:
                    Debug(message, ex);
                    break;
            }
        }

        /// <summary>
        /// These checks read log4net's effective level, so callers can test them before building
        /// costly messages; Admin has no matching check here.
        /// </summary>
        public bool IsDebugEnabled
        {
            get { return Log.IsDebugEnabled; }
        }

        public bool IsErrorEnabled
        {
            get { return Log.IsErrorEnabled; }
        }

        public bool IsFatalEnabled
        {
            get { return Log.IsFatalEnabled; }
        }

        public bool IsInfoEnabled
        {
            get { return Log.IsInfoEnabled; }
        }

        public bool IsWarnEnabled
        {
            get { return Log.IsWarnEnabled; }
        }

        /// <summary>
        /// The message is an object, so log4net renders non-string values through its object
        /// renderers at write time.
        /// </summary>
        public void Debug(object message)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.Debug(message);
        }

        public void Debug(object message, Exception exception)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.Debug(message, exception);
        }

        /// <summary>
        /// Format overloads pass the format and arguments through unformatted; log4net formats only
        /// when the level is enabled, so disabled levels cost no string work.
        /// </summary>
        public void DebugFormat(string format, object arg0)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.DebugFormat(format, arg0);
        }

        public void DebugFormat(string format, params object[] args)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.DebugFormat(format, args);
        }

        /// <summary>
        /// The provider sets the culture used for formatting, for example whether 1.5 in args
        /// prints with a dot or a comma.
        /// </summary>
        public void DebugFormat(IFormatProvider provider, string format, params object[] args)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.DebugFormat(provider, format, args);
        }

        /// <summary>
        /// The fixed-arity overloads let callers with up to three arguments skip building a params
        /// array.
        /// </summary>
        public void DebugFormat(string format, object arg0, object arg1)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.DebugFormat(format, arg0, arg1);
        }

        public void DebugFormat(string format, object arg0, object arg1, object arg2)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.DebugFormat(format, arg0, arg1, arg2);
        }

        /// <summary>
        /// The Error overloads mirror the Debug ones one for one; only the log4net level differs.
        /// </summary>
        public void Error(object message)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.Error(message);
        }

        public void Error(object message, Exception exception)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.Error(message, exception);
        }

        public void ErrorFormat(string format, object arg0)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.ErrorFormat(format, arg0);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.ErrorFormat(format, args);
        }

        public void ErrorFormat(IFormatProvider provider, string format, params object[] args)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.ErrorFormat(provider, format, args);
        }

        public void ErrorFormat(string format, object arg0, object arg1)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.ErrorFormat(format, arg0, arg1);
        }

        public void ErrorFormat(string format, object arg0, object arg1, object arg2)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.ErrorFormat(format, arg0, arg1, arg2);
        }

        /// <summary>
        /// The Fatal overloads follow the same pattern at Fatal, the highest level that ILog's
        /// methods expose.
        /// </summary>
        public void Fatal(object message)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.Fatal(message);
        }

        public void Fatal(object message, Exception exception)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.Fatal(message, exception);
        }

        public void FatalFormat(string format, object arg0)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.FatalFormat(format, arg0);
        }

        public void FatalFormat(string format, params object[] args)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.FatalFormat(format, args);
        }

        public void FatalFormat(IFormatProvider provider, string format, params object[] args)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.FatalFormat(provider, format, args);
        }

        public void FatalFormat(string format, object arg0, object arg1)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.FatalFormat(format, arg0, arg1);
        }

        public void FatalFormat(string format, object arg0, object arg1, object arg2)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.FatalFormat(format, arg0, arg1, arg2);
        }

        /// <summary>
        /// The Info overloads follow the same pattern at log4net's Info level.
        /// </summary>
        public void Info(object message)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.Info(message);
        }

        public void Info(object message, Exception exception)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.Info(message, exception);
        }

        public void InfoFormat(string format, object arg0)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.InfoFormat(format, arg0);
        }

        public void InfoFormat(string format, params object[] args)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.InfoFormat(format, args);
        }

        public void InfoFormat(IFormatProvider provider, string format, params object[] args)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.InfoFormat(provider, format, args);
        }

        public void InfoFormat(string format, object arg0, object arg1)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.InfoFormat(format, arg0, arg1);
        }

        public void InfoFormat(string format, object arg0, object arg1, object arg2)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.InfoFormat(format, arg0, arg1, arg2);
        }

        /// <summary>
        /// The Warn overloads follow the same pattern at log4net's Warn level.
        /// </summary>
        public void Warn(object message)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.Warn(message);
        }

        public void Warn(object message, Exception exception)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.Warn(message, exception);
        }

        public void WarnFormat(string format, object arg0)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.WarnFormat(format, arg0);
        }
        public void WarnFormat(string format, params object[] args)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.WarnFormat(format, args);
        }

        public void WarnFormat(IFormatProvider provider, string format, params object[] args)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.WarnFormat(provider, format, args);
        }

        public void WarnFormat(string format, object arg0, object arg1)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.WarnFormat(format, arg0, arg1);
        }

        public void WarnFormat(string format, object arg0, object arg1, object arg2)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.WarnFormat(format, arg0, arg1, arg2);
        }

        /// <summary>
        /// log4net.ILog has no method that takes a Level, so this calls the underlying ILogger.
        /// Passing typeof(LogAdapter) as the boundary type makes location info such as the caller
        /// method skip this adapter and point at its caller. Messages are dropped when the logger's
        /// level is above AdminLevel.
        /// </summary>
        public void Admin(string message, Exception ex)
        {
            var correlationId = Logging.GetCorrelationId();
            Log.Logger.Log(typeof(LogAdapter), AdminLevel, message, ex);
        }

        /// <summary>
        /// Returns the same instance given to the constructor, letting code in this assembly call
        /// log4net directly and bypass the adapter's mapping.
        /// </summary>
        internal log4net.ILog Log4NetILog
        {
            get { return Log; }
        }
    }
}
