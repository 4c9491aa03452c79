using System;
using System.IO;
using ContentManager.Util;

namespace ZALVATRO.ContentPlayerTasks
{
    /// <summary>
    /// Watches the push-deployment folder: a command file ("*_Command-*.xml") raises
    /// CommandReceived with its path; a new deployment or attributes file raises
    /// DeploymentReceived, once until CompleteHandlingDeployment is called.
    /// </summary>
    internal class PushDeploymentListener : IDisposable
    {
        private const string CommandPattern = "*_Command-*.xml";
        private readonly FileSystemWatcher _watcher;
        private readonly object _lock = new object();
        private bool _isHandlingDeployment;

        public PushDeploymentListener(string path)
        {
            _watcher = new FileSystemWatcher(path) { IncludeSubdirectories = false };
            _watcher.Created += Watcher_Changed;
            _watcher.Changed += Watcher_Changed;
            _watcher.Renamed += (s, e) => Handle(e.FullPath);
        }

        public bool IsEnabled
        {
            get => _watcher.EnableRaisingEvents;
            set => _watcher.EnableRaisingEvents = value;
        }

        public event EventHandler<FieldEventArgs<string>> CommandReceived;

        public event EventHandler DeploymentReceived;

        private void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            Handle(e.FullPath);
        }

        public void ProcessExistingFiles(string path)
        {
            foreach (var file in Directory.GetFiles(path))
            {
                Handle(file);
            }
        }

        private void Handle(string path)
        {
            string name = Path.GetFileName(path);
            if (string.Equals(path, Paths.PushDeploymentNewDeploymentPath, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(path, Paths.PushDeploymentNewAttributesPath, StringComparison.OrdinalIgnoreCase))
            {
                lock (_lock)
                {
                    if (_isHandlingDeployment)
                    {
                        return;
                    }
                    _isHandlingDeployment = true;
                }
                DeploymentReceived?.Invoke(this, EventArgs.Empty);
            }
            else if (PathMatches(name))
            {
                CommandReceived?.Invoke(this, new FieldEventArgs<string>(path));
            }
        }

        private static bool PathMatches(string name)
        {
            return name.IndexOf("_Command-", StringComparison.OrdinalIgnoreCase) >= 0 &&
                name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase);
        }

        public void CompleteHandlingDeployment()
        {
            lock (_lock)
            {
                _isHandlingDeployment = false;
            }
        }

        public void Dispose()
        {
            _watcher.EnableRaisingEvents = false;
            _watcher.Dispose();
        }
    }
}
