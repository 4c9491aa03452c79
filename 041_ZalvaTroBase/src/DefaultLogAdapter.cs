using System;

namespace ZalvaTro.Base {
  /// <summary>
  /// The silent logger of DefaultProvider: every call is ignored and no level is enabled.
  /// </summary>
  public class DefaultLogAdapter : ILog {
    public bool IsDebugEnabled => false;
    public bool IsInfoEnabled => false;

    public void Write(LogLevel level, string message, Exception ex) { }
    public void Admin(string message, Exception ex) { }

    public void Debug(object message) { }
    public void Debug(object message, Exception exception) { }
    public void DebugFormat(string format, object arg0) { }
    public void DebugFormat(string format, params object[] args) { }
    public void DebugFormat(IFormatProvider provider, string format, params object[] args) { }
    public void DebugFormat(string format, object arg0, object arg1) { }
    public void DebugFormat(string format, object arg0, object arg1, object arg2) { }

    public void Info(object message) { }
    public void Info(object message, Exception exception) { }
    public void InfoFormat(string format, object arg0) { }
    public void InfoFormat(string format, params object[] args) { }
    public void InfoFormat(IFormatProvider provider, string format, params object[] args) { }
    public void InfoFormat(string format, object arg0, object arg1) { }
    public void InfoFormat(string format, object arg0, object arg1, object arg2) { }

    public void Warn(object message) { }
    public void Warn(object message, Exception exception) { }
    public void WarnFormat(string format, object arg0) { }
    public void WarnFormat(string format, params object[] args) { }
    public void WarnFormat(IFormatProvider provider, string format, params object[] args) { }
    public void WarnFormat(string format, object arg0, object arg1) { }
    public void WarnFormat(string format, object arg0, object arg1, object arg2) { }

    public void Error(object message) { }
    public void Error(object message, Exception exception) { }
    public void ErrorFormat(string format, object arg0) { }
    public void ErrorFormat(string format, params object[] args) { }
    public void ErrorFormat(IFormatProvider provider, string format, params object[] args) { }
    public void ErrorFormat(string format, object arg0, object arg1) { }
    public void ErrorFormat(string format, object arg0, object arg1, object arg2) { }

    public void Fatal(object message) { }
    public void Fatal(object message, Exception exception) { }
  }
}
