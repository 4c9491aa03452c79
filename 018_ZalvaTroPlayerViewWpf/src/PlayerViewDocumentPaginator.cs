/*
 * Base for WPF paginators whose page geometry comes from a Printer's printable area and margin.
 * PageSize falls back to the printable width and height until a caller sets it. ContentBox derives
 * the area inside the margins from PageSize. CreateDocumentPage wraps content in a Grid inset by
 * that margin, measures and arranges it to the page, and returns it as a DocumentPage. Subclasses
 * supply the remaining abstract paginator members and can extend Dispose(bool).
 */
using ContentManager.Util;
using ZalvaTro.Base;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;

namespace ZalvaTro.PlayerViewWpf
{
    internal abstract class PlayerViewDocumentPaginator : DocumentPaginator, IDisposable
    {
        /// <summary>
        /// Copied from the printer once, so later changes to that printer object do not affect this
        /// paginator.
        /// </summary>
        private readonly double _width;
        private readonly double _height;
        private readonly Thickness _margin;
        private readonly IDocumentPaginatorSource _paginatorSource;
        private Size _suggestedSize = Size.Empty;

		/// <summary>
		/// Initializes a new instance of the <see cref="PlayerViewDocumentPaginator" /> class.
		/// </summary>
		/// <param name="printer">The <see cref="Printer" /> object we will use for information 
		/// on the page dimensions that are being used.</param>
        public PlayerViewDocumentPaginator(Printer printer)
        {
            //  Initialize variables
            _width = printer.PrintableAreaWidth;
            _height = printer.PrintableAreaHeight;
            _margin = printer.Margin;

            _paginatorSource = new PaginatorSource(this); ;
        }

        protected Thickness Margin
        {
            get { return _margin; }
        }

        public override IDocumentPaginatorSource Source
        {
            get { return _paginatorSource; }
        }

        public override Size PageSize
        {
            get
            {
                // Size.Empty means "not set". Assigning Size.Empty later makes the next read fall
                // back to the printable area again.
                if (_suggestedSize == Size.Empty)
                {
                    _suggestedSize = new Size(_width, _height);
                }
                return _suggestedSize;
            }
            set { _suggestedSize = value; }
        }

        public Rect ContentBox
        {
            get
            {
                var pageSize = PageSize;
                // Example: a 800x1000 page with 50 left/right and 40 top/bottom margins gives
                // Rect(50, 40, 700, 920). A Rect with negative width or height throws
                // ArgumentException, which happens when the margins exceed the page.
                return new Rect(Margin.Left, Margin.Top, pageSize.Width - Margin.Left - Margin.Right, pageSize.Height - Margin.Top - Margin.Bottom);
            }
        }

        protected DocumentPage CreateDocumentPage(UIElement content)
        {
            // With infinite available size, the content measures to its own desired size,
            // unconstrained by the page.
            return CreateDocumentPage(content, new Size(double.PositiveInfinity, double.PositiveInfinity));
        }

        protected DocumentPage CreateDocumentPage(UIElement content, Size availableSize)
        {
            // Grid.Margin insets the content by the page margin. Content that already has a
            // logical parent cannot be added here, and WPF throws if you try.
            var outer = new Grid
            {
                Margin = Margin,
                Children = { content }
            };

            outer.Measure(availableSize);
            // The Grid is arranged over the whole page, and its own Margin supplies the inset.
            outer.Arrange(new Rect(new Point(0, 0), PageSize));
            // The bleed box and content box are left as Rect.Empty.
            return new DocumentPage(outer, PageSize, Rect.Empty, Rect.Empty);
        }

        ~PlayerViewDocumentPaginator()
        {
            // The finalizer path passes false, so overrides can tell finalization apart from an
            // explicit Dispose.
            Dispose(false);
        }

        public bool IsDisposed
        {
            get;
            private set;
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing">Are we disposing or finalizing</param>
        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated calls no-ops. Overrides should call the base method so this flag gets
            // set.
            if (IsDisposed)
                return;

            IsDisposed = true;
        }
    }
}
