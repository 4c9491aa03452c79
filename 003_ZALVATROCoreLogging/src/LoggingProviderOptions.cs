/*
 * Carries logging settings: paths, level, pattern, filters, optional rolling and console switches,
 * Logzio token and listen URL, plus AppName and EnvId, which unlike the rest stay settable after
 * construction.
 */
namespace ZALVATRO.CoreLogging;

public class LoggingProviderOptions
{
    public string BasePath { get; init; }
    public string LogsDirFromSettings { get; init; }
    public string LogLevel { get; init; }
    public string Pattern { get; init; }
    public string[] Filters { get; init; }
    public bool? EnableRollingLog { get; init; }
    public bool? EnableConsoleLog { get; init; }
    public string LogzioToken { get; init; }
    public string LogzioListenUrl { get; init; }
    public string AppName { get; set; }
    public string EnvId { get; set; }
}
