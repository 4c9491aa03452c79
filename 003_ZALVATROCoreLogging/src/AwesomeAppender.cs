/*
 * Extends log4net's rolling file appender so every file name is placed in one process-wide
 * directory, and adds manual rolling plus pause and resume. The directory is applied only when
 * File is assigned, so it must be set before the file name. Pause closes the file and Resume
 * reopens it in append mode, with the lock guarding the paused flag.
 */
using System;
using System.IO;
using log4net.Appender;

namespace ZALVATRO.CoreLogging;

public class AwesomeAppender : RollingFileAppender
{
    private readonly object _lock = new object();

    private bool _isPaused;

    private static string _logFileDirectory = Environment.CurrentDirectory;

    public static string LogFileDirectory
    {
        get { return _logFileDirectory; }
        set
        {
            if (value != null)
                _logFileDirectory = value;
        }
    }

    public override string File
    {
        get { return base.File; }
        set
        {
            if (!string.IsNullOrEmpty(LogFileDirectory) && !string.IsNullOrEmpty(value))
            {
                // Only the file name survives: with directory /var/app, "logs/Log.txt" becomes
                // /var/app/Log.txt.
                value = Path.Combine(LogFileDirectory, Path.GetFileName(value));
            }
            base.File = value;
        }
    }

    public void ManuallyRollFile(string toPath)
    {
        CloseFile();
        RollFile(File, toPath);
        SafeOpenFile(File, false);
    }

    public bool IsPaused
    {
        get
        {
            lock (_lock)
            {
                return _isPaused;
            }
        }
    }

    public void Pause()
    {
        lock (_lock)
        {
            if (_isPaused) return;

            CloseFile();
            _isPaused = true;
        }
    }

    public void Resume(string file)
    {
        lock (_lock)
        {
            if (!_isPaused) return;

            _isPaused = false;
            if (!string.IsNullOrEmpty(file))
                File = file;

            SafeOpenFile(File, true);
        }
    }
}
