/*
 * Static facade outside any namespace that forwards every logging call to one replaceable
 * ILoggingProvider. It starts with DefaultProvider, which discards everything, until
 * RegisterLogProvider installs another; from then on each call and property goes to the new
 * provider. PauseLogging returns a string map of the same type that ResumeLogging takes as
 * pausedLogFileNames.
 */
using System.Collections.Generic;

public static class Logging {
  private static readonly object _lock = new();
  /// <summary>
  /// Read on each call without taking _lock; only the swap in RegisterLogProvider locks.
  /// </summary>
  private static ZalvaTro.Base.ILoggingProvider LogProviderImpl { get; set; } = new ZalvaTro.Base.DefaultProvider();
  /// <summary>
  /// Each access re-reads the provider, so an ILog reference stored before a provider change keeps
  /// pointing at the old provider's logger.
  /// </summary>
  public static ZalvaTro.Base.ILog Logger { get { return LogProviderImpl.Logger; } }
  public static ZalvaTro.Base.ILog AuxLogger { get { return LogProviderImpl.AuxLogger; } }
  public static ZalvaTro.Base.ILog InteractionLogger { get { return LogProviderImpl.InteractionLogger; } }
  public static ZalvaTro.Base.ILog ReportDataLogger { get { return LogProviderImpl.ReportDataLogger; } }
  /// <summary>
  /// Delegates to the main Logger, not to the provider's own IsDebugEnabled flag.
  /// </summary>
  public static bool IsDebugEnabled { get { return Logger.IsDebugEnabled; } }
  public static bool IsInfoEnabled { get { return Logger.IsInfoEnabled; } }

  public static void RegisterLogProvider(ZalvaTro.Base.ILoggingProvider logProvider) {
    if (logProvider == null) {
      // Rejecting null keeps every forwarding member from dereferencing a missing provider.
      throw new System.ArgumentNullException(nameof(logProvider), "Cannot log provider to a null value.");
    }

    lock (_lock) {
      LogProviderImpl = logProvider;
    }
  }

  public static void SetCorrelationId(string correlationId) {
    LogProviderImpl.SetCorrelationId(correlationId);
  }

  public static string GetCorrelationId() {
    return LogProviderImpl.GetCorrelationId();
  }

  public static void SetLoggingLevel(string logLevel) {
    LogProviderImpl.SetLoggingLevel(logLevel);
  }

  public static void LogAdmin(string message) {
    // Passes a null exception to the two-argument overload.
    LogAdmin(message, null);
  }

  public static void LogAdmin(string message, System.Exception ex) {
    LogProviderImpl.LogAdmin(message, ex);
  }

  public static void Write(ZalvaTro.Base.LogLevel level, string message, System.Exception ex) {
    LogProviderImpl.Write(level, message, ex);
  }

  public static void RollLog(string toDirectory, ZalvaTro.Base.LogFileType logTypes) {
    LogProviderImpl.RollLog(toDirectory, logTypes);
  }

  /// <summary>
  /// Moves log files from the source path to the target directory using the registered provider.
  /// </summary>
  /// <param name="sourceLogPath">Where the logs currently reside</param>
  /// <param name="toDirectory"></param>
  public static void MoveLogFiles(string sourceLogPath, string toDirectory, bool moveOriginal ) {
    LogProviderImpl.MoveLogFiles( sourceLogPath, toDirectory, moveOriginal );
  }

  public static IDictionary<string, string> PauseLogging() {
    return LogProviderImpl.PauseLogging();
  }

  public static void ResumeLogging(string logFolderPath, IDictionary<string, string> pausedLogFileNames) {
    LogProviderImpl.ResumeLogging(logFolderPath, pausedLogFileNames);
  }

  public static void Disable() {
    LogProviderImpl.Disable();
  }

  /// <summary>
  /// Root Debug level, to improve efficiency of upper level logging.  If root level is lower than a log-line call,
  /// the processing can be avoided entirely.
  /// </summary>
  public static ZalvaTro.Base.LogLevel RootLevel {
    get {
      return LogProviderImpl.RootLevel;
    }
    set {
      // Changes the current provider only; a provider registered later keeps its own RootLevel.
      LogProviderImpl.RootLevel = value;
    }
  }
}
