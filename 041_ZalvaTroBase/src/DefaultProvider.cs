/*
 * Supplies a logging provider that does nothing: it hands out four separate DefaultLogAdapter
 * instances and otherwise ignores its calls. It returns null for the correlation id and an empty
 * map from PauseLogging.
 */
using System;
using System.Collections.Generic;

namespace ZalvaTro.Base {
  public class DefaultProvider : ILoggingProvider {
    public ILog Logger { get; }
    public ILog AuxLogger { get; }
    public ILog InteractionLogger { get; }
    public ILog ReportDataLogger { get; }
    /// <summary>
    /// Never assigned, so both flags stay false.
    /// </summary>
    public bool IsDebugEnabled { get; }
    public bool IsInfoEnabled { get; }

    public DefaultProvider() {
      // Starts at Error; RootLevel is the only state a caller can change here.
      RootLevel = LogLevel.Error;

      this.Logger = new DefaultLogAdapter();
      this.AuxLogger = new DefaultLogAdapter();
      this.InteractionLogger = new DefaultLogAdapter();
      this.ReportDataLogger = new DefaultLogAdapter();
    }

    public void SetCorrelationId(string correlationId) {
    }

    public string GetCorrelationId() {
      return default;
    }

    public void SetLoggingLevel(string logLevel) {
    }

    public void LogAdmin(string message) {
    }

    public void LogAdmin(string message, Exception ex) {
    }

    public void Write(LogLevel level, string message, Exception ex) {
    }

    public void RollLog(string toDirectory, LogFileType logTypes) {
    }

    public void MoveLogFiles(string sourceLogPath, string toDirectory, bool moveOriginal) {
    }

    public IDictionary<string, string> PauseLogging() {
      // A new empty map on each call, so passing it to ResumeLogging restores nothing.
      return new Dictionary<string, string>();
    }

    public void ResumeLogging(string logFolderPath, IDictionary<string, string> pausedLogFileNames) {
    }

    public void Disable() {
    }

    public LogLevel RootLevel { get; set; }

  }
}
