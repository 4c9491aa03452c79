/*
 * Wraps a log4net repository, chosen by a configuration assembly, behind four adapter loggers, and
 * adds a custom ADMIN level just above Error. Initialize must run first, either directly or
 * through SetConfigAssembly: it loads XML configuration, registers the level and builds the
 * loggers, and every other member reads the repository through ConfigAssembly. Each write first
 * makes sure a correlation id exists in the logical thread context. File maintenance works only on
 * the AwesomeAppender instances in the repository: RollLog rolls and moves their files, while
 * PauseLogging and ResumeLogging stop them and reopen them, possibly in a new folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using log4net;
using log4net.Appender;
using log4net.Config;
using ContentManager.Util;
using ZalvaTro.Base;
using log4net.Repository.Hierarchy;
using log4net.Util;

namespace ZALVATRO.CoreLogging;

public class LoggingProvider: ILoggingProvider
{ 
    public ZalvaTro.Base.ILog Logger { get; private set; }
    public ZalvaTro.Base.ILog AuxLogger { get; private set; }
    public ZalvaTro.Base.ILog InteractionLogger { get; private set; }
    public ZalvaTro.Base.ILog ReportDataLogger { get; private set; }

    /// <summary>
    /// Custom level built in Initialize and registered in the repository's level map; the two level
    /// converters compare against it, so they depend on Initialize having run.
    /// </summary>
    private log4net.Core.Level Admin;

    /// <summary>
    /// Selects the log4net repository; it stays null until Initialize receives a config path or
    /// SetConfigAssembly supplies an assembly.
    /// </summary>
    private Assembly ConfigAssembly { get; set; }

    public bool IsDebugEnabled { get; }
    public bool IsInfoEnabled { get; }

    public void AddAppender(log4net.Appender.IAppender appender)
    {
        this.Root.AddAppender(appender);
    }

    public void SetCorrelationId(string correlationId)
    {
        // LogicalThreadContext flows with async calls, so the id follows the logical operation
        // rather than one physical thread.
        LogicalThreadContext.Properties["correlationId"] = correlationId;
    }

    public string GetCorrelationId()
    {
        // Lazily creates a GUID on first use, so LogAdmin and Write always log with some id even
        // if no caller set one.
        var correlationId = LogicalThreadContext.Properties["correlationId"];
        if (correlationId == null)
        {
            var guid = Guid.NewGuid().ToString();
            SetCorrelationId(guid);
            return guid;
        }

        return correlationId.ToString();
    }
    public void SetLoggingLevel(string logLevel)
    {
        // A null or unrecognised string falls to the default and yields Info; "Trace" maps to
        // Debug, because the level enum offers no finer step.
        switch (logLevel)
        {
            case "Critical":
                Logging.RootLevel = LogLevel.Fatal;
                break;
            case "Debug":
                Logging.RootLevel = LogLevel.Debug;
                break;
            case "Error":
                Logging.RootLevel = LogLevel.Error;
                break;
            case "Information":
                Logging.RootLevel = LogLevel.Info;
                break;
            case "None":
                Logging.Disable();
                break;
            case "Trace":
                Logging.RootLevel = LogLevel.Debug;
                break;
            case "Warning":
                Logging.RootLevel = LogLevel.Warn;
                break;
            default:
                Logging.RootLevel = LogLevel.Info;
                break;
        }

        Logging.Logger.Debug($"Log level set to: " + Logging.RootLevel);
    }


    public void LogAdmin(string message)
    {
        this.LogAdmin(message, null);
    }

    public void LogAdmin(string message, Exception ex)
    {
        // Called only for its side effect of storing an id before the adapter formats the event.
        this.GetCorrelationId();
        this.Logger.Admin(message, ex);
    }

    public void Write(ZalvaTro.Base.LogLevel level, string message, Exception ex)
    {
        this.GetCorrelationId();
        this.Logger.Write(level, message, ex);
    }

    public void RollLog(string toDirectory, LogFileType logTypes)
    {
        var appenders = AllAwesomeAppenders();
        if (appenders == null)
            return;

        // Application selects files that Paths.IsApplicationLog accepts, Auxiliary selects the
        // rest, and All selects every appender.
        foreach (AwesomeAppender appender in appenders)
        {
            var filename = Path.GetFileName(appender.File);
            if ((logTypes == LogFileType.Application && Paths.IsApplicationLog(filename)) ||
                (logTypes == LogFileType.Auxiliary && !Paths.IsApplicationLog(filename)) ||
                (logTypes == LogFileType.All))
            {
                // For File "C:\logs\app.log" this gives "app-" plus a random name plus ".txt", for
                // example "app-ab12cd34.x9z.txt" inside toDirectory.
                var fileName = UniqueLogFileName(Path.GetFileNameWithoutExtension(appender.File));
                var uniqueFilePath = Path.Combine(toDirectory, fileName);
                
                //We are avoiding race conditions that would cause the test file to not be rolled if it doesn't exist
                try
                {
                    appender.ManuallyRollFile(uniqueFilePath);
                }
                catch
                {
                    // ignored
                }

                // Passing false moves only the numbered backups, because the live file has just
                // been rolled to the new path.
                MoveLogFiles(appender.File, toDirectory, false);
            }
        }
    }

    /// <summary>
    /// Move all log files with a particular prefix to a destination
    /// directory, renaming them each unique names with the same prefix.
    /// </summary>
    public void MoveLogFiles(string sourceLogPath, string toDirectory, bool moveOriginal)
    {
        var sourceLogName = Path.GetFileName(sourceLogPath);
        var sourceDirectory = Path.GetDirectoryName(sourceLogPath);

        // For "app.log" the glob finds "app.log.*" and the regex keeps numbered backups such as
        // "app.log.1" or "app.log.12".
        var pattern = $@"{sourceLogName}\.\d+";
        var regex = new Regex(pattern, RegexOptions.IgnoreCase);
        var logDir = new DirectoryInfo(sourceDirectory);
        foreach(var logFile in logDir.GetFiles($"{sourceLogName}.*", SearchOption.TopDirectoryOnly))
        {
            if (regex.IsMatch(logFile.Name))
            {
                string backupFileName = logFile.Name;

                // move the log file to the destination folder
                MoveLogFile(logFile.FullName, backupFileName, toDirectory);
            }
        }

        if (moveOriginal)
        {
            var prefix = Path.GetFileNameWithoutExtension(sourceLogName);
            // The original gets the prefix without its extension, so "app.log" lands as
            // "app-<random>.txt".
            MoveLogFile(sourceLogPath, prefix, toDirectory);
        }
    }

    public IDictionary<string, string> PauseLogging()
    {           
        Dictionary<string, string> pausedFiles = new Dictionary<string, string>();
        var appenders = AllAwesomeAppenders();
        if (appenders != null)
        {
            foreach (var appender in appenders)
            {
                if(!string.IsNullOrEmpty(appender.File))
                {
                    // Stores only the bare file name, so ResumeLogging can reopen the same name
                    // under a different folder.
                    pausedFiles[appender.Name] = Path.GetFileName(appender.File);
                }
                appender.Pause();
            }
        }
        return pausedFiles;
    }

    public void ResumeLogging(string logFolderPath, IDictionary<string, string> pausedLogFileNames)
    {
        // The static directory is shared by every appender and must be set before Resume, which
        // reopens the files relative to it.
        AwesomeAppender.LogFileDirectory = logFolderPath;
        var appenders = AllAwesomeAppenders();
        if (appenders != null)
        {
            foreach (var appender in appenders)
            {
                // Every appender's Name must be a key in the map, otherwise the dictionary indexer
                // throws.
                appender.Resume(pausedLogFileNames[appender.Name]);
            }                
        }
    }
    public void Disable()
    {
        // An Off threshold on the repository drops every event regardless of the individual logger
        // levels.
        LogManager.GetRepository(this.ConfigAssembly).Threshold = log4net.Core.Level.Off;
    }

    public ZalvaTro.Base.LogLevel RootLevel
    {
        // The getter throws ArgumentException if the root holds a level outside the six that are
        // mapped, such as All or Off.
        get => LogLevelFromCoreLevel(Root.Level); 
        set => Root.Level = CoreLevelFromLogLevel(value);
        
    }

    public void Initialize(string configFilePath, bool enableFileConfig)
    {
        if (enableFileConfig)
        {
            if (!String.IsNullOrEmpty(configFilePath))
            {
                ConfigAssembly = Assembly.GetExecutingAssembly();
                FileInfo configfile = new FileInfo(configFilePath);
                // Here ConfigAssembly becomes the executing assembly; in the other branch it keeps
                // whatever SetConfigAssembly set.
                XmlConfigurator.Configure(LogManager.GetRepository(ConfigAssembly), configfile);
            }
            else
            {
                XmlConfigurator.Configure(LogManager.GetRepository(ConfigAssembly));
            }
        }
        // log4net Error is 70000, so ADMIN is 70001, which ranks above Error and below Fatal
        // (110000) when events are filtered.
        Admin = new log4net.Core.Level(log4net.Core.Level.Error.Value + 1, "ADMIN");
        LogManager.GetRepository(ConfigAssembly).LevelMap.Add(Admin);

        Logger = new LogAdapter(LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType), Admin);

        AuxLogger = new LogAdapter(LogManager.GetLogger(ConfigAssembly, "Auxiliary"), Admin);
        InteractionLogger = new LogAdapter(LogManager.GetLogger(ConfigAssembly, "Interaction"), Admin);
        ReportDataLogger = new LogAdapter(LogManager.GetLogger(ConfigAssembly, "ReportData"), Admin);
    }

    public void SetConfigAssembly(Assembly assem, bool enableFileConfig)
    {
        this.ConfigAssembly = assem ?? throw new ArgumentNullException(nameof(assem), "Cannot set log4net configuration assembly to a null value.");
        this.Initialize(null, enableFileConfig);
    }

    /// <summary>
    /// Throws InvalidCastException if the repository is not a Hierarchy.
    /// </summary>
    private Logger Root => ((Hierarchy) LogManager.GetRepository(ConfigAssembly)).Root;

    private IEnumerable<AwesomeAppender> AllAwesomeAppenders()
    {
        var appenders = LogManager.GetRepository(ConfigAssembly).GetAppenders();
        if (appenders == null)
            return null;
            
        // Appenders of other types are silently skipped by every caller.
        return appenders.OfType<AwesomeAppender>();
    }

    private ZalvaTro.Base.LogLevel LogLevelFromCoreLevel(log4net.Core.Level value)
    {
        if (log4net.Core.Level.Compare(value, Admin) == 0)
        {
            return ZalvaTro.Base.LogLevel.Admin;
        }
        if (log4net.Core.Level.Compare(value, log4net.Core.Level.Debug) == 0)
        {
            return ZalvaTro.Base.LogLevel.Debug;
        }
        if (log4net.Core.Level.Compare(value, log4net.Core.Level.Error) == 0)
        {
            return ZalvaTro.Base.LogLevel.Error;
        }
        if (log4net.Core.Level.Compare(value, log4net.Core.Level.Fatal) == 0)
        {
            return ZalvaTro.Base.LogLevel.Fatal;
        }
        if (log4net.Core.Level.Compare(value, log4net.Core.Level.Info) == 0)
        {
            return ZalvaTro.Base.LogLevel.Info;
        }
        if (log4net.Core.Level.Compare(value, log4net.Core.Level.Warn) == 0)
        {
            return ZalvaTro.Base.LogLevel.Warn;
        }
        throw new ArgumentException($"Unknown {nameof(log4net.Core.Level)} value {value}", nameof(value));
    }

    private log4net.Core.Level CoreLevelFromLogLevel(ZalvaTro.Base.LogLevel value)
    {
        switch (value)
        {
            case ZalvaTro.Base.LogLevel.Admin:
                return Admin;
            case ZalvaTro.Base.LogLevel.Debug:
                return log4net.Core.Level.Debug;
            case ZalvaTro.Base.LogLevel.Error:
                return log4net.Core.Level.Error;
            case ZalvaTro.Base.LogLevel.Fatal:
                return log4net.Core.Level.Fatal;
            case ZalvaTro.Base.LogLevel.Info:
                return log4net.Core.Level.Info;
            case ZalvaTro.Base.LogLevel.Warn:
                return log4net.Core.Level.Warn;
            default:
                throw new ArgumentException($"Unknown {nameof(ZalvaTro.Base.LogLevel)} value: {value}", nameof(value));
        }
    }

    private static void MoveLogFile(string logPath, string destPrefix, string toDirectory)
    {
        var logName = UniqueLogFileName(destPrefix);
        var destPath = Path.Combine(toDirectory, logName);
        try
        {
            // Failures are swallowed, so one locked or missing file does not stop the remaining
            // moves.
            IO.MoveFile(logPath, destPath, false);
        }
        catch
        {
        }
    }

    private static string UniqueLogFileName(string prefix)
    {
        // Path.GetRandomFileName supplies a random eight-plus-three name, which makes name
        // collisions in the target folder unlikely.
        return prefix + "-" + Path.GetRandomFileName() + ".txt";
    }
}
