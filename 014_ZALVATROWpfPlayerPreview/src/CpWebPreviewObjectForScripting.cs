using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;

using Signage.Browser;
using ContentManager.DataModel;

using ZalvaTro.Base;

namespace ZALVATRO.WpfPlayerPreview
{
    /// <summary>
    /// Defines properties and methods that are available to scripts in the Microsoft Edge browser.
    /// </summary>
    [ComVisible(true)]
    public class CpWebPreviewObjectForScripting
    {
        private readonly IBrowserOfs _view;

        /// <summary>
        /// Creates a new instance of this object.
        /// </summary>
        /// <param name="previewController">The preview controller responding to this object.</param>
        /// <exception cref="ArgumentNullException"><paramref name="previewController"/> is <see langword="null" />.</exception>
        internal CpWebPreviewObjectForScripting(CpWebPreviewController previewController)
        {
            PreviewController = previewController ?? throw new ArgumentNullException(nameof(previewController));
        }

        /// <summary>
        /// Gets the preview controller that will respond to this object's methods.
        /// </summary>
        private CpWebPreviewController PreviewController { get; }

        /// <summary>
        /// These members run on the _view field, which the constructor never assigns.
        /// </summary>
        public virtual string GetUrl(string url)
        {
            return _view.GetUrl(url);
        }

        public virtual string MarkupValue(string markup)
        {
            return _view.MarkupValue(markup);
        }

        public virtual void RunScript(string script)
        {
            _view.RunScript(script);
        }

        /// <summary>
        /// Called from page script through the host object registered in the browser.
        /// </summary>
        public string? GetData(string jsonLocation)
        {
            return _view.GetData(jsonLocation);
        }

        public virtual void FatalError(string message)
        {
            PreviewController.FatalError(message);
        }

        public virtual void ReportError(string message)
        {
            PreviewController.ReportError(message);
        }

        public virtual void Log(string message, string logLevel)
        {
            // An unrecognised level name is logged at Info.
            if (!Enum.TryParse(logLevel, ignoreCase: true, out LogLevel level))
            {
                level = LogLevel.Info;
            }

            // The prefix sets web-player messages apart from the application's own log lines.
            message = "CPWEB: " +  message;
            switch (level)
            {
                case LogLevel.Admin:
                    Logging.LogAdmin(message); break;

                case LogLevel.Fatal:
                    Logging.Logger.Fatal(message); break;

                case LogLevel.Error:
                    Logging.Logger.Error(message); break;

                case LogLevel.Warn:
                    Logging.Logger.Warn(message); break;

                case LogLevel.Debug:
                    Logging.Logger.Debug(message); break;

                default:
                    Logging.Logger.Info(message); break;
            }
        }
    }
}
