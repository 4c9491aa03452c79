/*
 * Embeds an external player process in a Windows Forms panel. Start launches the executable in
 * preview mode, pointed at a player directory; Stop awaits the process's shutdown. Dispose starts
 * a stop without waiting for it and then disposes the panel. Zoom and IsActualSize only store
 * their values and call hooks that are empty here.
 */
using System;
using ContentManager.DataModel.Common;
using ContentManager.Util;
using static Logging;
using System.Threading.Tasks;
using System.Windows.Forms;
using ContentManager.DataModel;

namespace ZALVATRO.WpfPlayerPreview
{
    internal class HspPlayerViewContainer :
        IPlayerViewContainer, IDisposable
    {
        private readonly Panel _panel;
        private readonly EmbeddedUnityProcess _unityProcess;

        private bool _isActualSize;
        private decimal _zoom = decimal.One;

        private bool _isDisposed;

        public HspPlayerViewContainer(Panel panel)
        {
            _panel = panel ?? throw new ArgumentNullException(nameof(panel));

            // The process is bound to the panel given here, which serves as the surface it is
            // embedded in.
            _unityProcess = new EmbeddedUnityProcess(panel);
        }

        public bool IsActualSize
        {
            get => _isActualSize;
            set
            {
                // The hook runs only when the value actually changes, so setting the same value
                // again does nothing.
                if (_isActualSize != value)
                {
                    _isActualSize = value;
                    OnIsActualSizeChanged();
                }
            }
        }

        protected virtual void OnIsActualSizeChanged()
        {
        }

        public decimal Zoom
        {
            get => _zoom;
            set
            {
                // Like IsActualSize, the hook runs only on a real change, for example going from 1
                // to 1.5.
                if (_zoom != value)
                {
                    _zoom = value;
                    OnZoomChanged();
                }
            }
        }

        protected virtual void OnZoomChanged()
        {
        }

        public void Start(string hspExePath, string playerDirPath)
        {
            // The directory path is wrapped in quotes so that a path with spaces, such as C:\My
            // Dir, reaches the process as a single argument.
            var previewArguments = new[]
            {
                "--preview", "--playerDir", @$"""{playerDirPath}""",
            };

            _unityProcess.Start(hspExePath, previewArguments);
        }

        public async Task Stop()
        {
            await _unityProcess.Stop();
        }

        // Provides a "safe" version to call without awaiting.
        private async Task StopAndForget()
        {
            try
            {
                // Any failure is logged below instead of thrown, because callers run this without
                // awaiting the task.
                await Stop().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Error($"HspPlayerViewContainer: Error stopping Unity process.", ex);
            }
        }

        public void Update()
        {
        }

        ~HspPlayerViewContainer()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
                return;

            if (disposing)
            {
                // The returned task is not awaited; the panel is disposed right after the stop
                // begins, and any stop error is logged by StopAndForget.
                StopAndForget();

                _panel.Dispose();
            }

            _isDisposed = true;
        }
    }
}
