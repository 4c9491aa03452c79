/*
 * Turns a live-data view into printable WPF pages and into plain-text or HTML exports. The
 * constructor copies the view model and lays out every band once on an off-screen panel, which is
 * made tall enough for all rows when all pages are requested. It records each header, footer,
 * group and item band as a BandInfo tied to its event. GetPage then fills fixed-size pages in
 * order, redrawing each band as a word-wrapped Label, with _currentRowIndex as the cursor shared
 * between calls. When a field shows the total page count, the constructor repaginates until that
 * total stops changing; ExtractAllText and ExtractAllHtml walk the same band list without
 * paginating.
 */
using ContentManager.DataModel;
using ZalvaTro.Download.LiveData;
using Signage.LiveData;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Span = System.Windows.Documents.Span;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
    /// <summary>
    /// Paginator over a fixed list of bands captured at construction; pages are built on demand and
    /// cached in _pages, so later changes to the view model are not reflected.
    /// </summary>
    internal class LiveDataDocumentPaginator : DocumentPaginator, IDisposable
    {
        /// <summary>
        /// Original keeps bands and labels in layout order, Position sorts them top-to-bottom then
        /// left-to-right; Current prints from the view's current event, All forces layout from the
        /// first event. The first member of each enum is the default when the printer gives no
        /// argument.
        /// </summary>
        internal enum PrintOrder { Original, Position }
        internal enum Pages { Current, All }

        /// <summary>
        /// Any run of whitespace is a candidate line break when OutputBand wraps text that is too
        /// wide for the page.
        /// </summary>
        private static readonly Regex _whitespaceRegEx = new Regex(@"\s+", RegexOptions.Compiled);

        private readonly FreeFormLayoutHandler _layoutHandler;

        /// <summary>
        /// Keys read from printer.Arguments; each value is optional and the matching field keeps
        /// its default when absent.
        /// </summary>
        private const string PrintOrderKey = "printorder";
        private const string PagesKey = "pages";
        private const string FontKey = "font";
        private const string FontSizeKey = "fontsize";
        /// <summary>
        /// Keys in Container.Data shared with field resolution: the flag records that some field
        /// shows the total page count, and the two page values are set during pagination.
        /// </summary>
        private const string NeedTotalPagesKey = "zalvatro_needTotalPages";
        private const string TotalPagesKey = "_TotalPages";
        private const string CurrentPageKey = "_CurrentPage";


        private readonly double _width;
        private readonly double _height;
        /// <summary>
        /// Printer margins are subtracted from the printable area in GetPage to get the content
        /// size of each page.
        /// </summary>
        private Thickness _margin;
        /// <summary>
        /// Size of the on-screen region; temporarily given an unbounded height during layout when
        /// all pages are printed, then restored.
        /// </summary>
        private Size _outputSize;
        /// <summary>
        /// Size.Empty means no size was assigned, so PageSize falls back to the printable area.
        /// </summary>
        private Size _suggestedSize = Size.Empty;

        /// <summary>
        /// Item bands in print order, each pointing to its group band; _currentRowIndex indexes
        /// into this list.
        /// </summary>
        private readonly List<BandInfo> _allItemBandInfos = new List<BandInfo>();
        private readonly List<BandInfo> _allGroupBandInfos = new List<BandInfo>();

        private readonly BandInfo _headerBandInfo;
        private readonly BandInfo _footerBandInfo;

        /// <summary>
        /// Cache of generated pages; its count is both PageCount and the index of the next page
        /// GetPage will build, so pages must be produced in sequence.
        /// </summary>
        private IList<DocumentPage> _pages = new List<DocumentPage>();
        /// <summary>
        /// Index of the next item band to place; it carries over from one GetPage call to the next
        /// and is reset to zero after the last page.
        /// </summary>
        private int _currentRowIndex;
        private readonly IDocumentPaginatorSource _source;
        private LiveDataViewModel _viewModel;
        private bool _isDisposed;
        private bool _isPageCountValid;

        private FontFamily _fontFamily = new FontFamily("Verdana");
        private float _fontSize = 10;

        private readonly Pages _outputPages;
        private readonly PrintOrder _printOrder;

        #region Constructors

        /// <summary>
        /// Copies the view model so that printing does not disturb the live view, then lays out and
        /// registers all bands before any page is requested. The order matters: layout consumes
        /// events and moves Container.CurrentIndex, so the index is saved and restored around it,
        /// and field analysis and total-page computation run only after the band lists are
        /// complete.
        /// </summary>
        public LiveDataDocumentPaginator(LiveDataViewModel viewModel, Brush backgroundColor, ImageSource backgroundSource, Size regionSize, Printer printer)
        {
            _viewModel = new LiveDataViewModel(viewModel);

            // Starting guess for the total page count; ComputeTotalPages compares each full
            // pagination against this value and updates it until they agree.
            Container.Data[TotalPagesKey] = 1;
            Container.IsPrinting = true;
            _source = new PaginatorSource(this);

            _outputSize = regionSize;
            _width = printer.PrintableAreaWidth;
            _height = printer.PrintableAreaHeight;
            _margin = printer.Margin;

            if (printer.Arguments.ContainsKey(PrintOrderKey))
            {
                // Parsing ignores case, so "position" and "Position" both select
                // PrintOrder.Position; an unrecognised value makes Enum.Parse throw.
                _printOrder = (PrintOrder)Enum.Parse(typeof(PrintOrder), printer.Arguments[PrintOrderKey], true);
            }
            if (printer.Arguments.ContainsKey(PagesKey))
            {
                _outputPages = (Pages)Enum.Parse(typeof(Pages), printer.Arguments[PagesKey], true);
            }

            var originalOutputSize = _outputSize;

            if(_outputPages == Pages.All)
            {
                // With an effectively unbounded height, the layout pass fits every item band
                // instead of stopping at the bottom of the region, so all rows are registered for
                // printing.
                _outputSize = new Size(_outputSize.Width, Double.MaxValue);
            }

            if (printer.Arguments.ContainsKey(FontKey))
            {
                _fontFamily = new FontFamily(printer.Arguments[FontKey]);
            }
            if (printer.Arguments.ContainsKey(FontSizeKey))
            {
                // If parsing fails, _fontSize keeps its default value.
                float parsedFontSize;
                // A font size that does not parse leaves the default of 10 in place.
                if (float.TryParse(printer.Arguments[FontSizeKey], out parsedFontSize))
                {
                    _fontSize = parsedFontSize;
                }
            }

            // Off-screen panel that hosts the page, header and footer during the one-time layout;
            // it is never shown.
            var canvas = new DockPanel
            {
                Background = backgroundColor,
                Width      = _outputSize.Width,
                Height     = _outputSize.Height
            };

            var page = new WpfLiveDataPage();
            canvas.Children.Add(page.Panel);

            var container     = new WpfPageContainer(canvas);
            var bandCreator   = new WpfBandCreator(_viewModel);
            var measureHelper = new WpfLiveDataMeasurer(Player.Context);

            // The layout handler places bands on the page using the measurer; it is kept for the
            // paginator's lifetime and disposed with it.
            _layoutHandler = Player.CreateLayoutHandler(container, measureHelper);
            _layoutHandler.ManagePage(_viewModel, page, bandCreator);

            // Header and footer are bound to the event current before layout runs, because
            // RegisterBands later advances Container.CurrentIndex through the event list.
            var initialEvent = Container.Event;

            var headerBand = bandCreator.CreateHeaderBand();
            var header = headerBand as WpfBand;
            if (header != null)
            {
                // The header background is cut from the top strip of the background image,
                // Player.HeaderHeight tall.
                header.Panel.Background = backgroundSource == null ? null : LiveDataPlayerView.CreateBackgroundBrush(backgroundSource, new Rect(0, 0, backgroundSource.Width, Player.HeaderHeight));
                canvas.Children.Add(header.Panel);
            }

            // Header and footer belong to no group and carry no bounds, since they are not sorted
            // with the item bands.
            _headerBandInfo = new BandInfo(LiveDataRect.Empty, headerBand, null, initialEvent);

            var footerBand = bandCreator.CreateFooterBand();
            var footer = footerBand as WpfBand;
            if (footer != null)
            {
                footer.Panel.Background = backgroundSource == null ? null : LiveDataPlayerView.CreateBackgroundBrush(backgroundSource, new Rect(0, Player.HeaderHeight + Player.EventRowTop, backgroundSource.Width, backgroundSource.Height - Player.FooterHeight - Player.HeaderHeight));
                canvas.Children.Add(footer.Panel);
            }

            _footerBandInfo = new BandInfo(LiveDataRect.Empty, footerBand, null, initialEvent);

            // Forcibly set the current index to zero (from the initial event) if we are printing all pages.
            if(_outputPages == Pages.All)
            {
                // Printing all pages starts the layout from the first event rather than the one
                // currently on screen.
                Container.CurrentIndex = 0;
            }

            var originalStartIndex = Container.CurrentIndex;

            // The panel must be arranged and laid out before the band layout runs so the bands can
            // be measured at the panel's size.
            canvas.Arrange(new Rect(new Point(0, 0), _outputSize));
            canvas.UpdateLayout();

            var operation = _viewModel.CreateBandLayoutOperation();
            operation.LayOutBandsForward(_viewModel.DataIndex, -1, _layoutHandler);

            // Registration must follow layout, since it reads the bands the layout placed on the
            // page.
            RegisterBands(page);

            _viewModel.VisibleItemBandCount = operation.ItemBandCount;

            page.PanelBackground = backgroundSource == null ? null : LiveDataPlayerView.CreateBackgroundBrush(backgroundSource, new Rect(0, Player.HeaderHeight + Player.EventRowTop, backgroundSource.Width, backgroundSource.Height - Player.FooterHeight - Player.HeaderHeight));
            // Restores the index that layout and registration moved forward before page values are
            // recomputed.
            Container.CurrentIndex = originalStartIndex;
            _viewModel.UpdatePageValues(_layoutHandler);

            if (_printOrder == PrintOrder.Position)
            {
                // Sorts item bands by top edge, then by left edge on a tie. For example, bands at
                // (top 40, left 0), (top 10, left 50) and (top 10, left 5) end up in the order
                // (10,5), (10,50), (40,0).
                _allItemBandInfos.Sort((bandInfo1, bandInfo2) =>
                    {
                        var difference = bandInfo1.BandBounds.Top - bandInfo2.BandBounds.Top;
                        if (difference == 0)
                        {
                            difference = bandInfo1.BandBounds.Left.CompareTo(bandInfo2.BandBounds.Left);
                        }
                        return Math.Sign(difference);
                    });
            }

            // Undoes the unbounded height set for Pages.All.
            _outputSize = originalOutputSize; // Restore the original size, which may have been modified for pagination.

            // Clears any cached pages and moves Container.CurrentIndex back to zero; the saved
            // start index is restored afterwards.
            Reset();

            // Analyze Data/Builtins in use and handle any special cases we need to - {&pages} is the most significant here.
            AnalyzeFields();

            // Restore the current index in case paginating all pages forcibly set it to zero above.
            Container.CurrentIndex = originalStartIndex;

            // Compute totals pages now if need be - which can change page height calculations etc.
            if (Container.Data.ContainsKey(NeedTotalPagesKey) && (bool)Container.Data[NeedTotalPagesKey])
            {
                // Runs only when AnalyzeFields found a field that shows the total page count,
                // because that text can change band heights and so the number of pages.
                ComputeTotalPages();
            }
        }

        /// <summary>
        /// Walks the laid-out bands in page order. A group band is bound to the current event; each
        /// other band takes the next event from Container.EventList, moving Container.CurrentIndex
        /// forward, and is linked to the most recently seen group band. An item band before any
        /// group gets a null group.
        /// </summary>
        private void RegisterBands(LiveDataPage page)
        {
            var allBands = page.AllBands;

            foreach (var band in allBands)
            {
                var labelViewModels = band.ViewModel;
                if (band.ViewModel.BandType == BandType.GroupBy)
                {
                    // Group band bounds are kept for completeness; only item bands are sorted by
                    // position.
                    _allGroupBandInfos.Add(new BandInfo(labelViewModels.Bounds, band, null, Container.Event));
                }
                else
                {
                    var associatedEvent = Container.EventList[Container.CurrentIndex++];
                    var lastGroup = _allGroupBandInfos.LastOrDefault();

                    var info = new BandInfo(labelViewModels.Bounds, band, lastGroup, associatedEvent);

                    _allItemBandInfos.Add(info);
                }
            }
        }

        #endregion

        #region Destructors

        /// <summary>
        /// Finalizer path: only the view model is released, since the bands and layout handler may
        /// already have been finalized.
        /// </summary>
        ~LiveDataDocumentPaginator()
        {
            this.Dispose(false);
        }

        #endregion

        #region Properties

        /// <summary>
        /// False until GetPage has placed the last item band or aborted because a band could not
        /// fit.
        /// </summary>
        public override bool IsPageCountValid { get { return _isPageCountValid; } }

        /// <summary>
        /// Counts only pages built so far, so it grows as GetPage is called.
        /// </summary>
        public override int PageCount { get { return _pages.Count; } }

        public override Size PageSize
        {
            get
            {
                // Compared against Size.Empty to tell whether a caller has set a size.
                if (_suggestedSize == Size.Empty)
                {
                    _suggestedSize = new Size(_width, _height);
                }
                return _suggestedSize;
            }
            set
            {
                _suggestedSize = value;
            }
        }

        public override IDocumentPaginatorSource Source { get { return _source; } }

        #endregion

        #region Methods

        /// <summary>
        /// Builds one page by stacking the header at the top, the footer at the bottom and then as
        /// many group and item bands as still fit. Pages depend on the shared row cursor, so asking
        /// for page n first builds every earlier page; cached pages are returned as they are. A row
        /// that does not fit ends the page and starts the next one; a band that cannot fit even on
        /// an otherwise empty page ends printing.
        /// </summary>
        public override DocumentPage GetPage(int pageNumber)
        {
            // Page numbers past the end are rejected only once the final count is known; before
            // that, any non-negative number is accepted.
            if (pageNumber < 0 || (IsPageCountValid && pageNumber >= _pages.Count))
            {
                throw new ArgumentException($"Invalid page number: {pageNumber}.", nameof(pageNumber));
            }

            // If the page has previously been generated, return it from memory; otherwise generate it now.
            if (pageNumber > _pages.Count)
            {
                // Builds pages 0 to pageNumber-1 first so the row cursor reaches the right
                // position; for example, asking for page 3 with none built calls GetPage for 0, 1
                // and 2, then falls through to build page 3.
                for (var i = 0; i < pageNumber; ++i)
                {
                    GetPage(i);
                }
            }
            else if (pageNumber < _pages.Count)
            {
                return _pages[pageNumber];
            }

            // Start from the very first item on the first page.
            if (pageNumber == 0)
            {
                // Page 0 is rebuilt from the first row, which lets ComputeTotalPages run
                // pagination again after Reset.
                _currentRowIndex = 0;
            }

            // Stored 1-based so that page fields print "1" on the first page.
            Container.Data[CurrentPageKey] = pageNumber + 1;

            var documentWidth  = _width - _margin.Left - _margin.Right;
            var documentHeight = _height - _margin.Top - _margin.Bottom;
            var allGood        = true;

            var availableSize = new Size(documentWidth, documentHeight);
            var content       = new DockPanel();

            // A header with no labels adds nothing and takes no space.
            if (_headerBandInfo != null && _headerBandInfo.BandViewModel.LabelViewModels.Any())
            {
                Label label;
                allGood = OutputBand(_headerBandInfo, availableSize, out label);
                if (allGood)
                {
                    // Each placed band reduces the height left for the bands below it; the width
                    // stays the page content width.
                    availableSize = new Size(availableSize.Width, availableSize.Height - label.DesiredSize.Height);
                    content.Children.Add(label);
                    DockPanel.SetDock(label, Dock.Top);
                }
                else
                {
                    Logging.Logger.Warn("Unable to fit header on printed page. Printing aborted.");
                }
            }

            if (allGood && _footerBandInfo != null && _footerBandInfo.BandViewModel.LabelViewModels.Any())
            {
                Label label;
                allGood = OutputBand(_footerBandInfo, availableSize, out label);
                if (allGood)
                {
                    availableSize = new Size(availableSize.Width, availableSize.Height - label.DesiredSize.Height);
                    content.Children.Add(label);
                    DockPanel.SetDock(label, Dock.Bottom);
                }
                else
                {
                    Logging.Logger.Warn("Unable to fit footer on printed page. Printing aborted.");
                }
            }

            var stackPanel = new StackPanel();
            content.Children.Add(stackPanel);

            // lastGroup is local, so a group whose rows carry over onto this page is printed again
            // at its top.
            BandInfo lastGroup = null;
            bool atLeastOneRow = false, groupUsed = false;

            while (allGood && _currentRowIndex < _allItemBandInfos.Count)
            {
                BandInfo bandInfo = null;

                bandInfo = _allItemBandInfos[_currentRowIndex];

                // A group band is printed once, before the first row of that group on the page.
                if (bandInfo.GroupInfo != null && bandInfo.GroupInfo != lastGroup)
                {
                    groupUsed = false;
                    lastGroup = bandInfo.GroupInfo;
                    if (lastGroup.BandViewModel.LabelViewModels.Any())
                    {
                        Label label;
                        allGood = OutputBand(lastGroup, availableSize, out label);
                        if (allGood)
                        {
                            availableSize = new Size(availableSize.Width, availableSize.Height - label.DesiredSize.Height);
                            stackPanel.Children.Add(label);
                        }
                        else
                        {
                            Logging.Logger.Warn("Unable to fit group-by band on printed page. Printing aborted.");
                        }
                    }
                }

                if (allGood && bandInfo.BandViewModel.LabelViewModels.Any())
                {
                    Label label;
                    allGood = OutputBand(bandInfo, availableSize, out label);
                    if (allGood)
                    {
                        availableSize = new Size(availableSize.Width, availableSize.Height - label.DesiredSize.Height);
                        atLeastOneRow = true;
                        groupUsed = true;
                        stackPanel.Children.Add(label);
                        ++_currentRowIndex;
                    }
                    else
                    {
                        // At least one row already fits on the page, so the failure only means the
                        // page is full.
                        if (atLeastOneRow)
                        {
                            // The band that couldn't fit on the page belongs to a group, which was just added but unused - remove the empty group band.
                            if (bandInfo != null && groupUsed == false)
                            {
                                // Removes the group band that was placed for this row, so a group
                                // heading is not left at the bottom of a page with no rows under
                                // it.
                                stackPanel.Children.RemoveAt(stackPanel.Children.Count - 1);
                            }

                            // The remaining bands continue on the next page.
                            allGood = true;
                        }
                        else
                        {
                            Logging.Logger.Warn("Unable to fit at least one row on printed page. Printing aborted.");
                        }
                        // Leaves the loop whether the page is full or printing has stopped.
                        break;
                    }
                }
                else if (allGood)
                {
                    // Item bands with no labels are skipped without using any space.
                    ++_currentRowIndex;
                }
            }

            content.Width  = documentWidth;
            content.Height = documentHeight;

            // Measuring with infinite space lets each child report its natural size before the
            // panel is arranged at the page size.
            content.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            content.Arrange(new Rect(new Point(0, 0), PageSize));

            // The count becomes final when every row has been placed, or when allGood is false,
            // meaning a band could not fit and no more pages will be made.
            _isPageCountValid = !allGood || _currentRowIndex >= _allItemBandInfos.Count;

            if (_isPageCountValid)
            {
                // Reset to zero on the last page in case we're printing all pages. By resetting here, we start from zero again on the next round.
                _currentRowIndex = 0;
            }

            var page = new DocumentPage(content, PageSize, Rect.Empty, Rect.Empty);

            _pages.Add(page);

            return page;
        }

        // Funnels Label construction through a central location for better code maintenance.
        private Label CreateLabel()
        {
            var label = new Label();

            label.FontFamily = _fontFamily;
            label.FontSize   = _fontSize;

            return label;
        }

        /// <summary>
        /// Item bands, then group bands, then the header and footer when present; used to size HTML
        /// columns, to find page-count fields and to dispose bands.
        /// </summary>
        private IEnumerable<BandInfo> AllBandInfos
        {
            get
            {
                var allBandInfos = _allItemBandInfos.Concat(_allGroupBandInfos);

                if (_headerBandInfo != null)
                {
                    allBandInfos = allBandInfos.Concat(Enumerable.Repeat(_headerBandInfo, 1));
                }

                if (_footerBandInfo != null)
                {
                    allBandInfos = allBandInfos.Concat(Enumerable.Repeat(_footerBandInfo, 1));
                }

                return allBandInfos;
            }
        }

        /// <summary>
        /// Writes every band as an HTML table row: header rows in thead, group and item rows in
        /// tbody, and footer rows in tfoot. Unlike ExtractAllText, it reads the label texts as they
        /// are and does not resolve fields again.
        /// </summary>
        public string ExtractAllHtml()
        {
            var writer = new HtmlTextWriter(new StringWriter());

            writer.RenderBeginTag(HtmlTextWriterTag.Table);


            // Figure out how many columns our output is going to need - i.e. the number of labels of the label-most band.
            var columnCount = 0;

            foreach (var bandInfo in AllBandInfos)
            {
                // The widest band sets the column count; narrower rows are padded with empty cells
                // so every row has the same number of columns.
                columnCount = Math.Max(columnCount, bandInfo.BandViewModel.LabelViewModels.Count());
            }


            if (_headerBandInfo != null && _headerBandInfo.BandViewModel.LabelViewModels.Any())
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Thead);

                writer.InnerWriter.Write(_headerBandInfo.ExtractHtml(columnCount, _printOrder));

                writer.RenderEndTag();
            }

            writer.RenderBeginTag(HtmlTextWriterTag.Tbody);


            // Groups.
            BandInfo lastGroup = null;

            foreach (var bandInfo in _allItemBandInfos)
            {
                // As in GetPage, a group row is written only when the group changes, but across
                // the whole list rather than per page.
                if (bandInfo.GroupInfo != null && bandInfo.GroupInfo != lastGroup)
                {
                    lastGroup = bandInfo.GroupInfo;

                    writer.InnerWriter.Write(lastGroup.ExtractHtml(columnCount, _printOrder));
                }

                writer.InnerWriter.Write(bandInfo.ExtractHtml(columnCount, _printOrder));
            }


            writer.RenderEndTag();


            if (_footerBandInfo != null && _footerBandInfo.BandViewModel.LabelViewModels.Any())
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Tfoot);

                writer.InnerWriter.Write(_footerBandInfo.ExtractHtml(columnCount, _printOrder));

                writer.RenderEndTag();
            }


            writer.RenderEndTag();


            // The tags were written to the inner StringWriter, so its content is the finished
            // table.
            return writer.InnerWriter.ToString();
        }

        /// <summary>
        /// Writes the header, then each item band with a group line where the group changes, then
        /// the footer, one line per band. Each band's fields are resolved against its own event
        /// before its text is read.
        /// </summary>
        public string ExtractAllText()
        {
            var sb = new StringBuilder();

            if (_headerBandInfo != null && _headerBandInfo.BandViewModel.LabelViewModels.Any())
            {
                sb.AppendLine(_headerBandInfo.ExtractText(Container, _printOrder));
            }

            BandInfo lastGroup = null;

            foreach (var bandInfo in _allItemBandInfos)
            {
                if (bandInfo.GroupInfo != null && bandInfo.GroupInfo != lastGroup)
                {
                    lastGroup = bandInfo.GroupInfo;
                    sb.AppendLine(lastGroup.ExtractText(Container, _printOrder));
                }

                sb.AppendLine(bandInfo.ExtractText(Container, _printOrder));
            }

            if (_footerBandInfo != null && _footerBandInfo.BandViewModel.LabelViewModels.Any())
            {
                sb.AppendLine(_footerBandInfo.ExtractText(Container, _printOrder));
            }


            return sb.ToString();
        }

        /// <summary>
        /// Renders a band as a single Label and tells whether it fits the given height. Text wider
        /// than the available width is broken into lines at the last whitespace that fits, or
        /// mid-word when a line has none. On false, label is null and nothing should be added to
        /// the page.
        /// </summary>
        private bool OutputBand(BandInfo bandInfo, Size availableSize, out Label label)
        {
            label = CreateLabel();
            label.Content = bandInfo.ExtractText(Container, _printOrder);

            label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            var widthToMeasure = availableSize.Width;

            if (label.DesiredSize.Width > widthToMeasure)
            {
                // For example, with "alpha beta gamma" and a first fit of 12 characters ("alpha
                // beta g"), the last space before position 12 is at index 10, so "alpha beta" is
                // queued and "gamma" is measured next.
                var text = (string)label.Content;

                var queue = new Queue<string>();

                bool done = false;
                do
                {
                    var position = MeasureString(text, widthToMeasure);
                    if (position < text.Length)
                    {
                        // Look for the last whitespace character in what we have measured to fit on the current line.
                        var match = _whitespaceRegEx.Match(text, 0, position);
                        var index = -1;
                        var length = 0;
                        // Keeps the last whitespace run found within the fitting prefix, so the
                        // line breaks as late as possible.
                        for (; match.Success; match = match.NextMatch())
                        {
                            length = match.Length;
                            index = match.Index;
                        }

                        if (index < 0)
                        {
                            // With no whitespace in the fitting prefix, the word is cut at the
                            // measured width.
                            index = position;
                        }

                        // Enqueue the this line's worth of text, and set the remaining text so that it starts after whatever whitespace we used as a line delimiter.
                        queue.Enqueue(text.Substring(0, index));
                        // Skips the whole whitespace run, so the next line does not start with
                        // spaces.
                        text = text.Substring(index + length);

                        done = text.Length == 0;
                    }
                    else
                    {
                        queue.Enqueue(text);
                        done = true;
                    }
                } while (!done);

                label.Content = string.Empty;

                var i = 0;
                foreach (var line in queue)
                {
                    label.Content += line;
                    if (++i < queue.Count)
                    {
                        // Add linebreak to every line except the last line.
                        label.Content += Environment.NewLine;
                    }
                }

                label.UpdateLayout();
            }

            // Only height is checked against the space left; width has already been dealt with by
            // wrapping.
            if (label.DesiredSize.Height <= availableSize.Height)
            {
                return true;
            }

            label = null;

            return false;
        }

        /// <summary>
        /// Returns how many leading characters of text fit in availableWidth in the current label
        /// font. It starts from a length proportional to the width, shrinks it until it fits and
        /// then grows it one character at a time. Returns the full length when the whole text fits,
        /// and 0 for empty text or no width.
        /// </summary>
        private int MeasureString(string text, double availableWidth)
        {
            if (availableWidth <= 0 || text.Length == 0)
            {
                return 0;
            }

            // Measure initial text guess.

            var guess = text;
            var cutoff = guess.Length;

            var label = CreateLabel();
            label.Content = guess;

            label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            if (label.DesiredSize.Width > availableWidth)
            {
                // Guess a cutoff proportional to the available width, then trim one character at a time until it fits.

                var guessSize = guess.Length * availableWidth / label.DesiredSize.Width;

                guess = text.Substring(0, (int)guessSize);
                cutoff = guess.Length;

                label.Content = guess;
                label.UpdateLayout();

                while (label.DesiredSize.Width > availableWidth && cutoff > 0)
                {
                    guess = guess.Substring(0, guess.Length - 1);
                    cutoff = guess.Length;

                    label.Content = guess;
                    label.UpdateLayout();
                }

                // Slowly increment guess until it exceeds desired size, and trim it off (it exceeds desired size) so we are always within a character of not exceeding the desired size.
                while (label.DesiredSize.Width <= availableWidth && cutoff < text.Length)
                {
                    cutoff = guess.Length;
                    guess = text.Substring(0, guess.Length + 1);

                    label.Content = guess;
                    label.UpdateLayout();
                }
            }

            return cutoff;
        }

        /// <summary>
        /// Clears the page cache and count so that GetPage builds from page 0 again; the row cursor
        /// is reset when page 0 is built.
        /// </summary>
        private void Reset()
        {
            _pages = new List<DocumentPage>();
            _isPageCountValid = false;

            Container.CurrentIndex = 0;
        }

        /// <summary>
        /// Repaginates fully until the page count equals the stored total. For example, starting
        /// from 1, a run that yields 3 pages stores 3 and runs again; if that run also yields 3,
        /// the loop ends. The cache is then cleared so the printed pages are rebuilt with the final
        /// total.
        /// </summary>
        private void ComputeTotalPages()
        {
            var computing = true;

            while (computing)
            {
                Reset();

                var pageIndex = 0;
                while (!_isPageCountValid)
                {
                    // Each call builds the next page, and the loop ends when GetPage marks the
                    // count as final.
                    GetPage(pageIndex++);
                }

                // We're done when we stop finding a new total.
                if (pageIndex == (int)Container.Data[TotalPagesKey])
                {
                    computing = false;
                }
                else
                {
                    Container.Data[TotalPagesKey] = pageIndex;
                }
            }

            Reset();

            // Only do this once.
            Container.Data[NeedTotalPagesKey] = false;
        }

        /// <summary>
        /// Sets the flag that requests ComputeTotalPages when any label in any band shows the
        /// total-page builtin or markup containing {&amp;pages}, and stops at the first one found.
        /// </summary>
        private void AnalyzeFields()
        {
            var allLabelViewModels = AllBandInfos.SelectMany(bi => bi.BandViewModel.AllLabelViewModels);

            foreach (var viewModel in allLabelViewModels)
            {
                if (viewModel.FieldData is FreeFormBuiltinData builtinData)
                {
                    if (builtinData.Builtin is TotalPagesBuiltin)
                    {
                        Container.Data[NeedTotalPagesKey] = true;
                        return;
                    }
                }
                else if (viewModel.FieldData is FreeFormMarkupData markupData)
                {
                    if (markupData.Text.Contains("{&pages}"))
                    {
                        // If markup contains {&pages}, remember that fact for later so we can adjust for total page count if need be.
                        Container.Data[NeedTotalPagesKey] = true;
                        return;
                    }
                }
            }
        }


        /// <summary>
        /// Standard dispose pattern: managed resources are released here, and the finalizer is then
        /// suppressed.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the WPF bands and the layout handler only when called from Dispose; the copied
        /// view model is disposed on either path, and a second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed == true)
            {
                return;
            }
            if (disposing == true)
            {
                foreach (var band in this.AllBandInfos.Select(bi => bi.Band).Where(band => band != null).OfType<WpfBand>())
                {
                    band.Dispose();
                }

                if (null != _layoutHandler)
                {
                    _layoutHandler.Dispose();
                }
            }
            _isDisposed = true;

            _viewModel.Dispose();
        }

        /// <summary>
        /// Container and Player come from the copied view model, so their state changes here do not
        /// affect the live view's copy of the view model.
        /// </summary>
        private LiveDataContainer Container => _viewModel.Container;
        private LiveDataPlayer Player => _viewModel.Player;

        #endregion

        #region [Private Types]

        /// <summary>BandInfo is a representative class of an item (or group) band, containing association info (with group info as the corresponding Event data for Events that do not contain any group info), the band bounds (for positional ordering of text output), the underlying band (for output), and the original view model from which the fields data (i.e. band/label data models) are derived from)</summary>
        private class BandInfo
        {
            /// <summary>
            /// Bounds are used for positional sorting, groupInfo links an item to its group band,
            /// and associatedEvent is the event its fields are resolved against.
            /// </summary>
            public BandInfo(LiveDataRect bandBounds, IBand band, BandInfo groupInfo, ContentManager.DataModel.Event associatedEvent)
            {
                BandBounds = bandBounds;
                Band = band;
                GroupInfo = groupInfo;
                AssociatedEvent = associatedEvent;
            }

            public LiveDataRect BandBounds { get; private set; }
            /// <summary>
            /// Null when the band itself is null.
            /// </summary>
            public BandViewModel BandViewModel => this.Band?.ViewModel;
            public IBand Band { get; private set; }

            public BandInfo GroupInfo { get; private set; }
            public ContentManager.DataModel.Event AssociatedEvent { get; private set; }

            /// <summary>
            /// Points the shared container at this band's event, resolves its field values and
            /// joins the label texts with single spaces. A separator is added before every label
            /// after the first, even an empty one, so labels "A", "" and "B" give "A  B". HTML text
            /// is decoded to plain characters and media labels add no text.
            /// </summary>
            public string ExtractText(LiveDataContainer container, PrintOrder printOrder)
            {
                // Assign DataContainer's Event for the duration of data model value variable resolution (which can themselves resolve to typical DataIndex-dependent builtins like {@viewNo}.)
                container.Event = this.AssociatedEvent;
                {
                    this.BandViewModel.UpdateFieldDataValues(container, null);
                }

                var sb = new StringBuilder();

                var needsSeparator = true;
                foreach (var viewModel in GetLabels(printOrder))
                {
                    if (needsSeparator)
                    {
                        needsSeparator = false;
                    }
                    else
                    {
                        sb.Append(" ");
                    }

                    if (!String.IsNullOrEmpty(viewModel.Text))
                    {
                        var text = viewModel.Text;
                        switch (viewModel.Format)
                        {
                            case LiveDataLabelFormat.Html:
                                text = System.Net.WebUtility.HtmlDecode(text);
                                break;
                            case LiveDataLabelFormat.Media:
                                text = String.Empty;
                                break;
                        }
                        sb.Append(text);
                    }
                }

                return sb.ToString();
            }

            /// <summary>
            /// Writes one table row with a cell per label: HTML text is written raw, a media label
            /// becomes an img element with its text as the encoded src, and other text is
            /// HTML-encoded. Rows with fewer labels than columnCount are padded with empty cells.
            /// </summary>
            public string ExtractHtml(int columnCount, PrintOrder printOrder)
            {
                var writer = new HtmlTextWriter(new StringWriter());

                writer.RenderBeginTag(HtmlTextWriterTag.Tr);

                var columnIndex = 0;
                foreach (var viewModel in GetLabels(printOrder))
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);

                    // Blank or whitespace-only text leaves the cell empty.
                    if (!String.IsNullOrWhiteSpace(viewModel.Text))
                    {
                        switch (viewModel.Format)
                        {
                            case LiveDataLabelFormat.Html:
                                writer.InnerWriter.Write(viewModel.Text);
                                break;
                            case LiveDataLabelFormat.Media:
                                writer.AddAttribute(HtmlTextWriterAttribute.Src, viewModel.Text, true);
                                writer.AddAttribute(HtmlTextWriterAttribute.Alt, String.Empty);
                                writer.RenderBeginTag(HtmlTextWriterTag.Img);
                                writer.RenderEndTag();
                                break;
                            default:
                                writer.WriteEncodedText(viewModel.Text);
                                break;
                        }
                    }

                    writer.RenderEndTag();

                    ++columnIndex;
                }

                for (; columnIndex < columnCount; ++columnIndex)
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    writer.RenderEndTag();
                }

                writer.RenderEndTag();

                return writer.InnerWriter.ToString() + Environment.NewLine;
            }

            /// <summary>
            /// Returns a copy of the band's labels, so sorting never reorders the band's own
            /// collection.
            /// </summary>
            private List<LabelViewModel> GetLabels(PrintOrder printOrder)
            {
                var labels = new List<LabelViewModel>(this.BandViewModel.LabelViewModels);

                // Sort the order of labels by position - default FreeForm library labels are almost literally random orderwise.
                // Unless this is just the headerBandInfo/footerBandInfo in which case its a no-op.
                if (printOrder == PrintOrder.Position)
                {
                    // Sorts by Y, then X, then by descending ZIndex. For example, two labels at
                    // the same X and Y with z-index 1 and 3 give 1 - 3 = -2, so the label with
                    // z-index 3 comes first.
                    labels.Sort((label1, label2) =>
                    {
                        var difference = label1.FieldData.Y - label2.FieldData.Y;

                        if (difference == 0)
                        {
                            difference = label1.FieldData.X - label2.FieldData.X;
                        }
                        if (difference == 0)
                        {
                            difference = label2.FieldData.ZIndex - label1.FieldData.ZIndex; // Order of z-index is flipped...
                        }

                        return Math.Sign(difference);
                    });
                }

                return labels;
            }
        }

        #endregion
    }
}
