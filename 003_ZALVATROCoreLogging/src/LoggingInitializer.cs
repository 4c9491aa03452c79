/*
 * Sets logging up in one of three ways, each registering the same shared LoggingProvider with
 * Logging: from options that build console, Logz.io and rolling-file appenders in code, from a
 * config file, or from an assembly. On the options route each listed logger name becomes a deny
 * filter, and that one filter list is attached to every enabled appender. Appenders are added to
 * log4net before the provider is initialized without a file, and the level is applied last.
 */
using System.Collections.Generic;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Config;
using log4net.Layout;
using ZalvaTro.Base;
using System.Reflection;
using log4net.Filter;
using System.Text;
using System.Linq;

namespace ZALVATRO.CoreLogging;

public static class LoggingInitializer
{
    /// <summary>
    /// One provider serves the whole process, so every initializer reconfigures the object that
    /// Logging holds.
    /// </summary>
    private static readonly LoggingProvider _loggingProvider = new LoggingProvider();

    /// <summary>
    /// Only records the config assembly; unlike InitializeFromConfigAssembly, it neither registers
    /// with Logging nor changes the log folder.
    /// </summary>
    public static void SetAssembly(Assembly assembly, bool enableFileConfig = false)
    {
        _loggingProvider.SetConfigAssembly(assembly, enableFileConfig);
    }

    public static void InitializeAppenders(LoggingProviderOptions parameters)
    {
        // Create a list of filters
        var filters = new List<IFilter>();
        // A null options object builds no appenders; the provider is still initialized and
        // registered, but no level is set.
        if (parameters != null)
        {
            if (parameters.Filters?.Any() ?? false)
            {
                foreach (var parameterFilter in parameters.Filters)
                {
                    // LoggerMatchFilter matches logger names by prefix, so an entry "Microsoft"
                    // also denies "Microsoft.Hosting"; events that match no entry are accepted.
                    var loggerFilter = new LoggerMatchFilter
                    {
                        LoggerToMatch = parameterFilter,
                        AcceptOnMatch = false // Do not send logs matching the filter
                    };
                    filters.Add(loggerFilter);
                }
            }
            // Log to console
            if (parameters.EnableConsoleLog.HasValue)
            {
                if (parameters.EnableConsoleLog.Value)
                {
                    InitializeConsoleLogAppender(parameters.Pattern, filters);
                }
            }

            // Log to Logz.io
            if (!string.IsNullOrEmpty(parameters.LogzioToken) && !string.IsNullOrEmpty(parameters.LogzioListenUrl))
            {
                InitializeLogzioAppender(parameters.Pattern, parameters.LogzioToken, parameters.LogzioListenUrl, filters, parameters.AppName, parameters.EnvId);
            }

            // Log to rolling file
            if (parameters.EnableRollingLog.HasValue)
            {
                if (parameters.EnableRollingLog.Value)
                {
                    InitializeRollingLogFileAppender(parameters.Pattern, filters);
                }
            }
        }

        _loggingProvider.Initialize(null, false);
        Logging.RegisterLogProvider(_loggingProvider);
        // The level goes through Logging, so it is set once the provider is registered.
        if (parameters != null)
            _loggingProvider.SetLoggingLevel(parameters.LogLevel);
    }

    public static void InitializeFromConfigFile(string configFile, bool enableFileConfig = false)
    {
        _loggingProvider.Initialize(configFile, enableFileConfig);
        Logging.RegisterLogProvider(_loggingProvider);
    }

    public static void InitializeFromConfigAssembly(Assembly assembly, string logFolderPath = null, bool enableFileConfig = false)
    {
        // Set before the assembly configuration runs, so any AwesomeAppender whose File is
        // assigned afterwards lands in this folder.
        if (logFolderPath != null)
            AwesomeAppender.LogFileDirectory = logFolderPath;
        _loggingProvider.SetConfigAssembly(assembly, enableFileConfig);
        Logging.RegisterLogProvider(_loggingProvider);
    }

    private static void InitializeConsoleLogAppender(string pattern, List<IFilter> filters)
    {
        // Apply configuration for console logging
        var consoleAppender = new ConsoleAppender();
        consoleAppender.Layout = StringToPattern(pattern);
        consoleAppender.ActivateOptions();
        // Add the filters from the configuration
        if (filters.Any())
        {
            foreach (var filter in filters)
            {
                consoleAppender.AddFilter(filter);
            }
        }
        // Configure adds the appender to the root logger, so it receives every event not denied by
        // its filters, alongside the other appenders.
        BasicConfigurator.Configure(consoleAppender);
    }

    private static void InitializeLogzioAppender(string pattern, string token, string listenerUrl, List<IFilter> filters, string appName, string envId)
    {
        // Apply Logzio settings
        var logzioAppender = new CustomLogzioAppender(appName, envId);
        logzioAppender.Layout = StringToPattern(pattern);
        logzioAppender.AddToken(token);
        logzioAppender.AddType("log4net");
        logzioAppender.AddListenerUrl(listenerUrl);
        logzioAppender.AddDebug(false);
        // Events are batched up to 100 or for 5 seconds, sent gzip-compressed, with at most 3
        // attempts 2 seconds apart.
        logzioAppender.AddBufferSize(100);
        logzioAppender.AddBufferTimeout(System.TimeSpan.Parse("00:00:05"));
        logzioAppender.AddRetriesMaxAttempts(3);
        logzioAppender.AddRetriesInterval(System.TimeSpan.Parse("00:00:02"));
        logzioAppender.AddGzip(true);
        logzioAppender.JsonKeysCamelCase(false);
        logzioAppender.UseStaticHttpClient(false);
        logzioAppender.ParseJsonMessage(true);
        logzioAppender.AddTraceContext(false);
        logzioAppender.ActivateOptions();
        // Add the filters from the configuration
        if (filters.Any())
        {
            foreach (var filter in filters)
            {
                logzioAppender.AddFilter(filter);
            }
        }
        BasicConfigurator.Configure(logzioAppender);
    }

    /// <summary>
    /// Size rolling with a static name: once Log.txt passes 5,000,000 bytes it becomes Log.txt.1,
    /// older backups shift up, and at most 9 are kept.
    /// </summary>
    private static void InitializeRollingLogFileAppender(string pattern, List<IFilter> filters)
    {
        // Apply configuration for rolling log file
        var awesomeAppender = new AwesomeAppender
        {
            AppendToFile = true,
            File = @"Log.txt",
            Encoding = Encoding.UTF8,
            Layout = StringToPattern(pattern),
            MaxSizeRollBackups = 9,
            MaximumFileSize = "5000000",
            RollingStyle = RollingFileAppender.RollingMode.Size,
            StaticLogFileName = true
        };

        // ActivateOptions opens the file, so File must already be set. The name was moved into
        // AwesomeAppender.LogFileDirectory, the current directory by default, when it was
        // assigned.
        awesomeAppender.ActivateOptions();

        // Add the filters from the configuration
        if (filters.Any())
        {
            foreach (var filter in filters)
            {
                awesomeAppender.AddFilter(filter);
            }
        }

        BasicConfigurator.Configure(awesomeAppender);
    }

    /// <summary>
    /// ActivateOptions parses ConversionPattern; each appender gets its own layout built from the
    /// same pattern string.
    /// </summary>
    private static PatternLayout StringToPattern(string pattern)
    {
        var patternLayout = new PatternLayout
        {
            ConversionPattern = pattern
        };
        patternLayout.ActivateOptions();
        return patternLayout;
    }
}
