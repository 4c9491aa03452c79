/*
 * Wraps a WPF print queue, either the default one or one named by a player context variable, and
 * prepares a print ticket and page margin for it. The constructor picks the queue, derives a
 * starting margin from the printer's borderless setting or imageable area, and then applies
 * comma-separated "key=value" arguments through HandleParameter. Callers can then call
 * AutoAdjustOrientation to turn the page for content of a given size. After that, Print sends a
 * paginated document through an XPS writer using the shared PrintTicket. Dispose releases the
 * queue.
 */
using System;
using System.Collections.Generic;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ZalvaTro.Base;
using ZalvaTro.Contracts;
using ZalvaTro.Download.Context;
using ContentManager.DataModel;

namespace ZalvaTro.PlayerViewWpf
{
    public class Printer : IDisposable
    {
        /// <summary>
        /// True once an "orientation" argument has been applied; AutoAdjustOrientation then leaves
        /// the orientation alone.
        /// </summary>
        protected bool DidUserSpecifyOrientation => _didUserSpecifyOrientation;

        bool _didUserSpecifyOrientation;
        bool _isDisposed;
        readonly object _lock = new object();

        const string TopMarginKey = "topmargin";
        const string BottomMarginKey = "bottommargin";
        const string LeftMarginKey = "leftmargin";
        const string RightMarginKey = "rightmargin";
        const string OrientationKey = "orientation";

        /// <summary>
        /// The field initializer runs before the constructor body, so this default queue is kept
        /// unless a printer variable replaces it.
        /// </summary>
        PrintQueue _printQueue = LocalPrintServer.GetDefaultPrintQueue();

        public virtual PrintTicket PrintTicket { get; private set; }

        public virtual IDictionary<string, string> Arguments { get; private set; }

        /// <summary>
        /// Queried again on each access with the current ticket, so it reflects orientation changes
        /// made later.
        /// </summary>
        public PrintCapabilities PrintCapabilities => _printQueue.GetPrintCapabilities(PrintTicket);

        /// <summary>
        /// Falls back to 0 when the printer reports no oriented media size.
        /// </summary>
        public virtual double PrintableAreaWidth => PrintCapabilities.OrientedPageMediaWidth ?? 0;

        public virtual double PrintableAreaHeight => PrintCapabilities.OrientedPageMediaHeight ?? 0;

        public Printer(IPlayerContext context, string[] arguments)
        {
            // Allow using a different printer than the default one.
            if (context.TryGetVariableValue(Channel.SystemVariableNamePrinter, out var printerName))
            {
                var localPrintServer = new LocalPrintServer();
                _printQueue = localPrintServer.GetPrintQueue(printerName);
            }

            // Throw an exception if the printer couldn't be found.
            if (_printQueue == null)
            {
                // The message includes the printer name only when printerName is not null.
                throw new ArgumentException("Unable to print to printer" + (printerName == null ? "." : " with the name \"" + printerName + "\"."));
            }

            PrintTicket = _printQueue.DefaultPrintTicket;

            // Set a default margin to avoid content being printed outside
            // the printable area.
            bool setDefaultMargin = false;
            // A borderless ticket gets a zero margin; a bordered or unspecified setting takes the
            // margin from the imageable area.
            if (PrintTicket.PageBorderless != null)
            {
                if (PrintTicket.PageBorderless.Value == PageBorderless.Borderless)
                {
                    Margin = new Thickness(0);
                }
                else
                {
                    setDefaultMargin = true;
                }
            }
            else
            {
                setDefaultMargin = true;
            }

            if (setDefaultMargin)
            {
                var capabilities = _printQueue.GetPrintCapabilities(PrintTicket);

                PageImageableArea printableArea = capabilities.PageImageableArea;

                // The imageable origin is mirrored to the opposite sides, so an origin of 24,18
                // gives Thickness(24,18,24,18).
                Margin = new Thickness(printableArea.OriginWidth, printableArea.OriginHeight, printableArea.OriginWidth, printableArea.OriginHeight);
            }

            Arguments = new Dictionary<string, string>(Event.Comparer);

            // Handle the user supplied arguments.
            if (arguments != null && arguments.Length == 1)
            {
                var kvps = arguments[0].Split(',');
                foreach (var kvp in kvps)
                {
                    var pair = kvp.Split('=');
                    if (pair.Length > 0)
                    {
                        // An entry without '=' is passed on with an empty value, and any text
                        // after a second '=' is dropped, so "a=b=c" yields name "a" and value "b".
                        var split = pair.Length > 1;
                        var value = split ? pair[1] : null;

                        // Never set a null value.
                        value ??= "";

                        // Names are lowercased so they match the lowercase key constants.
                        HandleParameter(pair[0].ToLowerInvariant(), Base.Text.RemoveQuotes(value));
                    }
                }
            }
        }

        ~Printer()
        {
            Dispose(false);
        }

        /// <summary>
        /// Records every argument, including unrecognised ones, in Arguments. Margin values go
        /// through double.Parse, which throws on an empty or non-numeric value. Because Thickness
        /// is a struct, the margin is copied, changed and assigned back at the end. Orientation is
        /// parsed case-insensitively, so "landscape" maps to PageOrientation.Landscape.
        /// </summary>
        protected virtual void HandleParameter(string name, string value)
        {
            Arguments[name] = value;

            var margin = Margin;

            switch (name)
            {
                case TopMarginKey:
                    margin.Top = double.Parse(value);
                    break;
                case BottomMarginKey:
                    margin.Bottom = double.Parse(value);
                    break;
                case LeftMarginKey:
                    margin.Left = double.Parse(value);
                    break;
                case RightMarginKey:
                    margin.Right = double.Parse(value);
                    break;
                case OrientationKey:
                    PrintTicket.PageOrientation = (PageOrientation)Enum.Parse(typeof(PageOrientation), value, true);
                    _didUserSpecifyOrientation = true;
                    break;
            }

            Margin = margin;
        }

        /// <summary>
        /// Printer busy or needs-intervention states are only logged and do not stop the job. An
        /// exception from the writer is logged and swallowed, so callers get no sign that printing
        /// failed.
        /// </summary>
        [STAThread]
        public virtual void Print(DocumentPaginator paginator)
        {
            // Check that printer isn't already doing a job.
            if (_printQueue.NumberOfJobs > 0)
            {
                Logging.Logger.Warn("The printer is already occupied with a printing job.");
            }

            // Check that printer isn't out of paper, or if it has paper in the wrong tray etc..
            if (_printQueue.NeedUserIntervention)
            {
                Logging.Logger.Warn("The printer needs user intervention in order to continue.");
            }

            var documentWriter = PrintQueue.CreateXpsDocumentWriter(_printQueue);
            try
            {
                documentWriter.Write(paginator, PrintTicket);
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Unexpected exception while printing document.", ex);
            }
        }

        public Thickness Margin { get; set; }

        /// <summary>
        /// Does nothing if the user chose an orientation or the ticket has none. A switch is
        /// considered only when the content overflows the page in some dimension. Example with
        /// media 816x1056 and content 1000x700: the ratios are 0.816 and 1.51, so the current fit
        /// is 0.816. Turned, the ratios are 1056/1000=1.056 and 816/700=1.166, giving 1.056. Since
        /// 1.056 &gt; 0.816, the orientation flips.
        /// </summary>
        public void AutoAdjustOrientation(Size size)
        {
            if (_didUserSpecifyOrientation || PrintTicket.PageOrientation == null)
            {
                return;
            }

            var homePrintCapabilities = _printQueue.GetPrintCapabilities(PrintTicket);

            if (!homePrintCapabilities.OrientedPageMediaWidth.HasValue ||
                !homePrintCapabilities.OrientedPageMediaHeight.HasValue)
            {
                return;
            }

            var squeezeRatioPortrait = homePrintCapabilities.OrientedPageMediaWidth.Value / size.Width;
            var squeezeRatioLandscape = homePrintCapabilities.OrientedPageMediaHeight.Value / size.Height;
            // The smaller ratio limits how much the content must shrink to fit on the page.
            var squeezeRatio = Math.Min(squeezeRatioPortrait, squeezeRatioLandscape);

            // Switch to the opposite orientation when it produces a better fit.
            if (squeezeRatioPortrait < 1 ||
                squeezeRatioLandscape < 1)
            {
                var squeezeRatioReversePortrait = homePrintCapabilities.OrientedPageMediaHeight.Value / size.Width;
                var squeezeRatioReverseLandscape = homePrintCapabilities.OrientedPageMediaWidth.Value / size.Height;
                var reverseSqueezeRatio = Math.Min(squeezeRatioReversePortrait, squeezeRatioReverseLandscape);

                // A switch happens only when turning the page would require less shrinking.
                if (reverseSqueezeRatio > squeezeRatio)
                {
                    PageOrientation? oppositeOrientation;
                    switch (PrintTicket.PageOrientation.Value)
                    {
                        case PageOrientation.Landscape:
                            oppositeOrientation = PageOrientation.Portrait;
                            break;
                        case PageOrientation.Portrait:
                            oppositeOrientation = PageOrientation.Landscape;
                            break;
                        case PageOrientation.ReverseLandscape:
                            oppositeOrientation = PageOrientation.ReversePortrait;
                            break;
                        case PageOrientation.ReversePortrait:
                            oppositeOrientation = PageOrientation.ReverseLandscape;
                            break;
                        default:
                            oppositeOrientation = null;
                            break;
                    }

                    if (oppositeOrientation != null)
                    {
                        // The opposite orientation is applied only if the printer lists it as a
                        // capability; otherwise a warning is logged and the ticket stays
                        // unchanged.
                        if (homePrintCapabilities.PageOrientationCapability.Contains((PageOrientation)oppositeOrientation))
                        {
                            PrintTicket.PageOrientation = oppositeOrientation;
                        }
                        else
                        {
                            Logging.Logger.Warn("Printer: Attempted to change orientation to " + oppositeOrientation + ", but capability is not supported by current printer.");
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The lock and flag let only the first call, from Dispose or the finalizer, dispose the
        /// queue.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }
                _isDisposed = true;
            }

            _printQueue?.Dispose();
        }
    }
}
