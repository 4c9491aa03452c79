using System;
using System.IO;
using System.Linq;
using log4net;
using Xunit;
using ZalvaTro.Base;
using ZALVATRO.CoreLogging;

// log4net's repository is process-wide: the tests of this class run one after another and each resets it.
public class LoggingTests : IDisposable
{
    private static readonly System.Reflection.Assembly Asm = typeof(LoggingTests).Assembly;
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "corelogging-" + Guid.NewGuid().ToString("N"));

    public LoggingTests() => Directory.CreateDirectory(_dir);

    public void Dispose()
    {
        LogManager.ResetConfiguration(Asm);
        Logging.RegisterLogProvider(new DefaultProvider());
        try { Directory.Delete(_dir, true); } catch (IOException) { }
    }

    private static string Read(string path)
    {
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }

    private string LiveLog => Path.Combine(_dir, "Log.txt");

    [Fact]
    public void AppConfigSetup_WritesAtConfiguredLevelIntoLogFolder()
    {
        // As the programs start: app.config appenders, log folder given; the file keeps only its name.
        LoggingInitializer.InitializeFromConfigAssembly(Asm, _dir, true);

        Logging.Logger.Info("info line");
        Logging.Logger.Debug("debug line");
        Logging.LogAdmin("admin line");

        var text = Read(LiveLog);
        Assert.Contains("INFO info line", text);
        Assert.Contains("ADMIN admin line", text);
        Assert.DoesNotContain("debug line", text);
        Assert.Equal(LogLevel.Info, Logging.RootLevel);
    }

    [Fact]
    public void OptionsSetup_RootLevelAndLoggerFiltersDropLines()
    {
        AwesomeAppender.LogFileDirectory = _dir;
        LoggingInitializer.SetAssembly(Asm);
        LoggingInitializer.InitializeAppenders(new LoggingProviderOptions
        {
            Pattern = "%level %message%newline",
            EnableRollingLog = true,
            Filters = new[] { "Auxiliary" },
            LogLevel = "Warning",
        });

        Logging.Logger.Info("below level");
        Logging.Logger.Warn("warn line");
        Logging.Write(LogLevel.Fatal, "fatal line", null);
        Logging.AuxLogger.Error("filtered logger");

        var text = Read(LiveLog);
        Assert.Contains("WARN warn line", text);
        Assert.Contains("FATAL fatal line", text);
        Assert.DoesNotContain("below level", text);
        Assert.DoesNotContain("filtered logger", text);
        Assert.Equal(LogLevel.Warn, Logging.RootLevel);
    }

    [Fact]
    public void RollLog_MovesLiveFileAndNumberedBackupsAndStartsAFreshFile()
    {
        LoggingInitializer.InitializeFromConfigAssembly(Asm, _dir, true);
        File.WriteAllText(LiveLog + ".1", "old backup");
        File.WriteAllText(LiveLog + ".old", "not a backup");
        var upload = Directory.CreateDirectory(Path.Combine(_dir, "upload")).FullName;

        Logging.Logger.Info("before roll");
        Logging.RollLog(upload, LogFileType.All);
        Logging.Logger.Info("after roll");

        var moved = Directory.GetFiles(upload).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToList();
        Assert.Equal(2, moved.Count);
        Assert.StartsWith("Log-", moved[0]);
        Assert.Contains("before roll", Read(Path.Combine(upload, moved[0])));
        Assert.StartsWith("Log.txt.1-", moved[1]);
        Assert.True(File.Exists(LiveLog + ".old"));
        var live = Read(LiveLog);
        Assert.Contains("after roll", live);
        Assert.DoesNotContain("before roll", live);
    }

    [Fact]
    public void LogzioSetup_HandsTaggedEventsToShipper()
    {
        var shipped = Path.Combine(_dir, "shipped.jsonl");
        LoggingInitializer.SetAssembly(Asm);
        LoggingInitializer.InitializeAppenders(new LoggingProviderOptions
        {
            Pattern = "%message",
            LogzioToken = "token",
            LogzioListenUrl = new Uri(shipped).AbsoluteUri,
            AppName = "TestApp",
            EnvId = "env-1",
        });
        Logging.SetCorrelationId("corr-42");

        Logging.Logger.Warn("to logzio");
        LogManager.Flush(5000);

        var line = Read(shipped).Split('\n').Single(l => l.Contains("\"message\":\"to logzio\""));
        Assert.Contains("\"level\":\"WARN\"", line);
        Assert.Contains("\"type\":\"log4net\"", line);
        Assert.Contains("\"appName\":\"TestApp\"", line);
        Assert.Contains("\"envId\":\"env-1\"", line);
        Assert.Contains("\"correlationId\":\"corr-42\"", line);
    }
}
