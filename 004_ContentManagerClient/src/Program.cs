/*
 * Starts the desktop client and defines small adapters used by its main window and chart previews.
 * Main first sets the shared data path and creates the local folders. StartApplication then loads
 * settings, configures HTTP defaults, logging and crash handlers, and migrates user settings. It
 * then creates the WPF App, a splash screen, the main controller and the preview factories, and
 * runs the main form's message loop until it closes. The adapter classes forward calls to static
 * browser lifecycle state, and the chart preview view routes player events into its browser
 * component.
 */
using ContentManager.UI.Settings;
using ContentManager.UI.Wpf.Charts;
using ContentManager.UI.Wpf.Opening;
using ZalvaTro.Download;
using ZalvaTro.PlayerViewChrome;
using ZalvaTro.PlayerViewEdge;
using ZalvaTro.PlayerViewWpf.Browser;
using Signage.Contents;
using ContentManager.DataModel;
using ContentManager.UI;
using ContentManager.UI.ViewModels.Charts;
using ZalvaTro.PlayerViewCommon;
using System;
using System.Configuration;
using System.Globalization;
using System.Net;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
#pragma warning disable format

#nullable enable

namespace ContentManagerClient;

internal static class Program
{
  /// <summary>
  /// Any exception thrown before the try block below escapes to Main's catch, which logs it and
  /// returns -1 without showing a dialog.
  /// </summary>
  private static void StartApplication()
  {
    SettingsInitializer.LoadAppSettings();

    ProxySettings.InitializeDefaultProxy();

    // HTTP requests with a body are sent at once rather than first waiting for a 100-Continue
    // reply from the server.
    ServicePointManager.Expect100Continue = false;

    if (Boolean.TryParse(ConfigurationManager.AppSettings["CheckRemoteCertificateNames"], out bool usage) && usage == false)
    {
      ServicePointManager.ServerCertificateValidationCallback += (_, _, _, errors) =>
        errors == SslPolicyErrors.None || errors == SslPolicyErrors.RemoteCertificateNameMismatch;
    }

    ZALVATRO.CoreLogging.LoggingInitializer.InitializeFromConfigAssembly(System.Reflection.Assembly.GetExecutingAssembly(),
      ContentManager.Util.Paths.ContentManagerLogPath, true);
    // Each process run gets a fresh GUID, so the log entries of one session can be grouped.
    Logging.SetCorrelationId(Guid.NewGuid().ToString());

    Application.ThreadException += Application_ThreadException;
    // CatchException sends UI-thread exceptions to the ThreadException handler instead of ending
    // the process; this mode must be set before any window or control is created.
    Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
    // This handler covers exceptions on other threads, and it cannot stop the process from
    // terminating afterwards.
    AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
    Application.EnableVisualStyles();
    // Both calls must come before the first control is created, which is why they precede the
    // splash screen and main form.
    Application.SetCompatibleTextRenderingDefault(false);
    // Per-monitor DPI awareness (PerMonitorV2): on .NET Framework set by App.config's DpiAwareness.
        
    Logging.LogAdmin(string.Concat("Starting application \"", "Content Experience Builder", "\", version ",
      ContentManager.UI.Shared.Util.ContentExperienceBuilderVersion, " at " , DateTime.Now.ToString(), " using ",	CultureInfo.CurrentCulture.EnglishName , "."));

    InitializeSettings();

    DynamicUrlSearch.AddSearchPath(Application.StartupPath);

    var app = new ContentManager.UI.App();
    // With OnExplicitShutdown, closing WPF windows does not end the App; the process lifetime
    // follows the Windows Forms message loop instead.
    app.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;

    // The splash view is passed as a factory delegate, so the splash screen object decides when
    // the view is built.
    ISplashScreen splashScreen = new ThreadedSplashScreen(() => new SplashScreenWpf());
    splashScreen.Run();

    try
    {
      ContentManager.Util.RegistryTweaks.CheckForCustomZalvatroCommonDataPath();

      var mainFormController = new MainFormController();
      MainFormControllerHost.Create(mainFormController);
      InitializePreviewControllerFactories();

      PreviewFactoryHost.Register(new ChartPreviewFactory());

      var chromiumServices = new ChromiumServices();
      var edgeServices = new EdgeServices();
      // Blocks until the main form closes; UI-thread exceptions inside the loop go to
      // Application_ThreadException rather than to the catch below.
      Application.Run(new MainForm(mainFormController, splashScreen, chromiumServices, edgeServices));
    }
    catch (Exception ex)
    {
      // The exception is not rethrown, so Main still returns 0 after this dialog.
      Logging.Logger.Error("Unexpected exception while running application.", ex);

      MessageBox.Show(
        $"A fatal error occurred and the application will have to exit:\n\"{ex.Message}\"\n\n" +
        $"The log file under\n'{ContentManager.Util.Paths.ContentManagerLogPath}'\nmay contain more information.",
        "Fatal Error");
    }
  }

  private static void InitializePreviewControllerFactories()
  {
    ContentManager.UI.Preview.PreviewControllerFactoryHost.HostedFactory = new ZALVATRO.WpfPlayerPreview.PreviewControllerFactory(ContentManager.UI.Wpf.UiUtil.CachePath);
  }

  /// <summary>
  /// The configuration file is checked before the migration and upgrade steps run, and the default
  /// connection is set before the steps that read it.
  /// </summary>
  private static void InitializeSettings()
  {
    SettingsInitializer.EnsureValidConfigurationFile();
    SettingsInitializer.MigrateUserSettings();
    SettingsInitializer.MigrateUserSettingsLocalToRoaming();
    SettingsInitializer.UpgradeSettings();
    SettingsInitializer.SetDefaultConnectionFromAppSettings();
    // Must come after `SetDefaultConnection` as it relies on DataModel.ContentManagerSettings.Instance.Default being populated.
    SettingsInitializer.MigrateCustomColors();
    SettingsInitializer.InitializeShowFeatures();
  }

  #region Application level exception handling
  /// <summary>
  /// Catches unhandled exceptions for the applications main (UI) thread.
  /// </summary>
  private static void Application_ThreadException(Object sender, ThreadExceptionEventArgs e)
  {
    Logging.Logger.Error("Unexpected thread exception.", e.Exception);

    // After the dialog closes, the application keeps running.
    MessageBox.Show(
      $"An unexpected problem occurred:{Environment.NewLine}{e.Exception.Message}",
      "Unexpected Problem");
  }

  /// <summary>
  /// Catches unhandled exceptions for the current application domain.
  /// </summary>
  private static void CurrentDomain_UnhandledException(Object sender, UnhandledExceptionEventArgs e)
  {
    String message;
    // ExceptionObject may be a thrown object that is not an Exception, so both cases are handled.
    if (e.ExceptionObject is Exception exception)
    {
      Logging.Logger.Error("Unhandled exception on current domain.", exception);
      message = exception.Message;
    }
    else
    {
      Logging.Logger.Error("Unhandled exception on current domain. Non-exception object: " + e.ExceptionObject?.ToString());
      // Concatenating onto an empty string turns a null result from the ?. operator into "", so
      // message is never null.
      message = string.Empty + e.ExceptionObject?.ToString();
    }

    MessageBox.Show(
      $"An unexpected problem occurred:{Environment.NewLine}{message}",
      "Unexpected Problem");
  }
  #endregion

  /// <summary>
  /// The UI thread must be single-threaded apartment for Windows Forms and WPF.
  /// </summary>
  [STAThread]
  private static int Main(String[] args)
  {
    var exitCode = 0;
    var hasBeenHandled = false;

    try
    {
      // Setup Data directory and registries. Needed to be done before any logging can be setup.
      ContentManager.Util.Paths.SetZalvatroCommonDataPath(ContentManager.Util.RegistryTweaks.ReadZalvatroCommonDataPath());
      ContentManager.Util.IO.EnsureDirectoryExists(ContentManager.Util.Paths.LocalSettingsPath);
      ContentManager.Util.IO.EnsureDirectoryExists(ContentManager.Util.Paths.LocalLicensesPath);
      // The log directory is created here, before StartApplication initializes logging with that
      // path.
      ContentManager.Util.IO.EnsureDirectoryExists(ContentManager.Util.Paths.ContentManagerLogPath);
      ContentManager.Util.IO.EnsureDirectoryExists(ContentManager.Util.Paths.ContentManagerPluginsPath);
      ContentManager.Util.IO.EnsureDirectoryExists(ContentManager.Util.Paths.LocalAppsPath);


      if (hasBeenHandled == false)
      {
        StartApplication();
      }
    }
    catch (Exception ex)
    {
      var message = "Unexpected exception while running application: " + ex.Message;
      Logging.Logger.Error(message, ex);
      // For example, a failure creating any directory above makes the process exit with code -1.
      exitCode = -1;
    }

    return exitCode;
  }
}

/// <summary>
/// Holds no state of its own; every instance writes the same static debug flag.
/// </summary>
public class EdgeServices : IEdgeServices
{
  public void SetIsDebugEnabled(Boolean isEnabled)
  {
    EdgeComponent.IsDebugEnabled = isEnabled;
  }
}

/// <summary>
/// Forwards to static lifecycle state, so all instances report and change the same browser process.
/// </summary>
public class ChromiumServices : IChromiumServices
{
  public Boolean HasStarted => ChromeLifecycle.HasStarted;

  public void SetIsDebugEnabled(Boolean isEnabled)
  {
    ChromeLifecycle.IsDebugEnabled = isEnabled;
  }

  public void Shutdown()
  {
    ChromeLifecycle.ShutDown();
  }
}

/// <summary>
/// Registered with the preview host at startup; it builds a new view for each player passed in.
/// </summary>
public class ChartPreviewFactory : IPreviewFactory
{
  public Object CreateView(ContentManager.UI.ViewModels.Charts.PreviewPlayer player)
  {
    return new ChartPreviewPlayerView(player);
  }
}

public class ChartPreviewPlayerView : BrowserBasedPlayerView<ContentManager.UI.ViewModels.Charts.PreviewPlayer>
{
  public ChartPreviewPlayerView(ContentManager.UI.ViewModels.Charts.PreviewPlayer player) : base(player, null)
  {
  }

  protected override async Task HandlePlayerStarting(StartingEventArgs e)
  {
    await base.HandlePlayerStarting(e);
    // On start the base view runs first and then the browser component; stopping below uses the
    // reverse order.
    await base.BrowserComponent.HandlePlayerStarting(e);
  }

  protected override async Task HandlePlayerStopping(StopEventArgs e)
  {
    await base.BrowserComponent.HandlePlayerStopping(e);
    await base.HandlePlayerStopping(e);
  }

  protected override async Task HandlePlayerPropertyChanged(String propertyName)
  {
    // Property changes that arrive after disposal are dropped, so the browser is not touched once
    // the view is gone.
    if (IsDisposed)
    {
      return;
    }

    if (propertyName == nameof(ContentManager.UI.ViewModels.Charts.PreviewPlayer.DocumentInfo))
    {
      // DocumentInfo changes are loaded into the browser and not passed to the base class; every
      // other property name falls through to the base handler.
      await BrowserComponent.LoadDocumentInfo(TypedPlayer.DocumentInfo);
      return;
    }

    await base.HandlePlayerPropertyChanged(propertyName);
  }
}
