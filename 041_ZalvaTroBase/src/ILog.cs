using System;

namespace ZalvaTro.Base {
  /// <summary>
  /// The logger the Logging facade hands out; one method for each level and format overload.
  /// </summary>
  public interface ILog {
    bool IsDebugEnabled { get; }
    bool IsInfoEnabled { get; }

    void Write(LogLevel level, string message, Exception ex);
    void Admin(string message, Exception ex);

    void Debug(object message);
    void Debug(object message, Exception exception);
    void DebugFormat(string format, object arg0);
    void DebugFormat(string format, params object[] args);
    void DebugFormat(IFormatProvider provider, string format, params object[] args);
    void DebugFormat(string format, object arg0, object arg1);
    void DebugFormat(string format, object arg0, object arg1, object arg2);

    void Info(object message);
    void Info(object message, Exception exception);
    void InfoFormat(string format, object arg0);
    void InfoFormat(string format, params object[] args);
    void InfoFormat(IFormatProvider provider, string format, params object[] args);
    void InfoFormat(string format, object arg0, object arg1);
    void InfoFormat(string format, object arg0, object arg1, object arg2);

    void Warn(object message);
    void Warn(object message, Exception exception);
    void WarnFormat(string format, object arg0);
    void WarnFormat(string format, params object[] args);
    void WarnFormat(IFormatProvider provider, string format, params object[] args);
    void WarnFormat(string format, object arg0, object arg1);
    void WarnFormat(string format, object arg0, object arg1, object arg2);

    void Error(object message);
    void Error(object message, Exception exception);
    void ErrorFormat(string format, object arg0);
    void ErrorFormat(string format, params object[] args);
    void ErrorFormat(IFormatProvider provider, string format, params object[] args);
    void ErrorFormat(string format, object arg0, object arg1);
    void ErrorFormat(string format, object arg0, object arg1, object arg2);

    void Fatal(object message);
    void Fatal(object message, Exception exception);
  }
}
