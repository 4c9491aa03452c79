/*
 * Defines a logging service with four named loggers, level checks and a settable root level.
 * Callers can tag entries with a correlation ID, write at a chosen LogLevel, and roll or move log
 * files selected by LogFileType. PauseLogging returns a map of names that ResumeLogging takes
 * back, so the two calls are used as a pair.
 */
using System;
using System.Collections.Generic;

namespace ZalvaTro.Base {
    public interface ILoggingProvider {
        ILog Logger { get; }
        ILog AuxLogger { get; }
        ILog InteractionLogger { get; }
        ILog ReportDataLogger { get; }

        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }

        void SetCorrelationId(string correlationId);
        string GetCorrelationId();
        void SetLoggingLevel(string logLevel);

        void LogAdmin(string message);
        void LogAdmin(string message, Exception ex);
        void Write(LogLevel level, string message, Exception ex);
        void RollLog(string toDirectory, LogFileType logTypes);
        void MoveLogFiles(string sourceLogPath, string toDirectory, bool moveOriginal);
        IDictionary<string, string> PauseLogging();
        void ResumeLogging(string logFolderPath, IDictionary<string, string> pausedLogFileNames);
        void Disable();

        LogLevel RootLevel { get; set; }
    }
}
