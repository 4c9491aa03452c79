using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using ContentManager.Util;
using ZALVATRO.CoreLogging;
using ZALVATRO.DeviceManagement;

namespace ZALVATRO.ContentPlayerTasks
{
    /// <summary>
    /// The player's Windows service ("ContentPlayerService"): its main class is MainTask, made on
    /// start and disposed on stop. Started from a terminal, it runs in the foreground until Enter
    /// or Ctrl+C.
    /// </summary>
    public class ContentPlayerService : ServiceBase, IMainTaskHelper
    {
        public const string Name = "ContentPlayerService";

        private readonly object _lock = new object();
        private MainTask _mainTask;

        public ContentPlayerService()
        {
            ServiceName = Name;
            CanStop = true;
            CanShutdown = true;
        }

        public static int Main(string[] args)
        {
            RegistryTweaks.CheckForCustomZalvatroCommonDataPath();
            // The service's log: Log.txt in the service log folder (and the console in the foreground).
            Directory.CreateDirectory(Paths.LocalContentPlayerServiceLogPath);
            AwesomeAppender.LogFileDirectory = Paths.LocalContentPlayerServiceLogPath;
            LoggingInitializer.SetAssembly(typeof(ContentPlayerService).Assembly);
            LoggingInitializer.InitializeAppenders(new LoggingProviderOptions
            {
                Pattern = "%date %-5level %message%newline%exception",
                EnableRollingLog = true,
                EnableConsoleLog = true,
            });
            using (var service = new ContentPlayerService())
            {
                // Mono reports every process as non-interactive: there it always runs in the foreground.
                bool isService = !Environment.UserInteractive && Type.GetType("Mono.Runtime") == null;
                if (isService)
                {
                    Run(service);
                    return 0;
                }
                using (var stopped = new ManualResetEventSlim())
                {
                    Console.CancelKeyPress += (s, e) => { e.Cancel = true; stopped.Set(); };
                    service.OnStart(args);
                    Console.WriteLine(Name + " running; press Enter or Ctrl+C to stop.");
                    Task.Run(() => { Console.ReadLine(); stopped.Set(); });
                    stopped.Wait();
                    service.OnStop();
                }
            }
            return 0;
        }

        /// <summary>
        /// The task the service runs now, or null while stopped.
        /// </summary>
        public MainTask MainTask
        {
            get { lock (_lock) return _mainTask; }
        }

        protected override void OnStart(string[] args)
        {
            lock (_lock)
            {
                _mainTask = new MainTask(this);
                _mainTask.Start();
            }
        }

        protected override void OnStop()
        {
            MainTask mainTask;
            lock (_lock)
            {
                mainTask = _mainTask;
                _mainTask = null;
            }
            mainTask?.Dispose();
        }

        protected override void OnShutdown()
        {
            OnStop();
        }

        internal void StartTask(string[] args) => OnStart(args);

        internal void StopTask() => OnStop();

        public DriveDetector CreateDriveDetector()
        {
            return new DriveDetector();
        }

        public void Reboot()
        {
            bool isWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            Process.Start(isWindows ? "shutdown" : "/sbin/shutdown", isWindows ? "/r /f /t 0" : "-r now");
        }

        /// <summary>
        /// Stops the running task and starts a new one in this process, off the caller's thread
        /// (the caller is the task itself).
        /// </summary>
        public void RestartService()
        {
            Task.Run(() =>
            {
                OnStop();
                OnStart(new string[0]);
            });
        }

        public ICloudLicenseCertificateRepository CreateCertRepo()
        {
            return new CloudLicenseCertificateStoreRepository();
        }
    }
}
