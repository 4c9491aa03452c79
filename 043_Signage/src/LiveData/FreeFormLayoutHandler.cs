/*
 * Lays out the bands of one live-data page at fixed designed positions inside a page container,
 * and forwards page-level queries to a page arranger that it creates once. ManagePage must run
 * before the page accessors, which throw until it has. The arranger's band-change event is raised
 * again to this handler's own listeners. For each creation or update request, the band and label
 * sizes are computed first. A position is then chosen from the previous band's bounds and the
 * layout's transverse behavior, and the result reports whether the band fits in the container.
 */
using ZalvaTro.Contracts;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ContentManager.DataModel;

namespace Signage.LiveData;

public class FreeFormLayoutHandler : IBandLayoutHandler, IDisposable
{
    protected LiveDataPlayer Player { get; }
    protected FreeFormEventListLayout Layout
    {
        // Read from the player on every access rather than stored, so it follows whatever layout
        // the player currently holds.
        get { return Player.FreeFormLayout; }
    }

    /// <summary>
    /// Gets the view.
    /// </summary>
    public IElement PageContainer { get; }
    public ILiveDataMeasurer Measurer { get; }

    protected PageArranger? PageArranger { get; private set; }
    public bool IsManagingPage => PageArranger != null;

    /// <summary>
    /// No arranger exists yet; ManagePage creates it, and until then IsManagingPage is false.
    /// </summary>
    public FreeFormLayoutHandler(LiveDataPlayer player, IElement pageContainer, ILiveDataMeasurer measurer)
    {
        Player = player;
        PageContainer = pageContainer;
        Measurer = measurer;
    }

    public void ManagePage(LiveDataViewModel viewModel, LiveDataPage page, IBandCreator bandCreator)
    {
        // A handler manages at most one page, so a second ManagePage call throws instead of
        // replacing the arranger.
        if (PageArranger != null)
        {
            throw new InvalidOperationException("Page arranger already created.");
        }

        // The arranger comes from a virtual factory so subclasses can supply their own; its band
        // changes are then re-raised through PageArrangerChangedBands.
        PageArranger = CreatePageArranger(viewModel, page, bandCreator);
        PageArranger.BandsChanged += PageArranger_BandsChanged;
    }

    protected virtual PageArranger CreatePageArranger(LiveDataViewModel viewModel, LiveDataPage page, IBandCreator bandCreator)
    {
        return new PageArranger(this, viewModel, page, bandCreator);
    }

    protected void AssertIsManagingPage()
    {
        if (!IsManagingPage)
        {
            throw new InvalidOperationException("This layout handler is not managing a page.");
        }
    }

    #region Page creation and handling

    private void PageArranger_BandsChanged(object? sender, EventArgs e)
    {
        OnPageArrangerChangedBands(e);
    }

    public event EventHandler? PageArrangerChangedBands;
    protected virtual void OnPageArrangerChangedBands(EventArgs e)
    {
        PageArrangerChangedBands?.Invoke(this, e);
    }

    public virtual void BeforeLayout()
    {
        PageArranger?.BeforeLayout();
    }

    public virtual void AfterLayout()
    {
        PageArranger?.AfterLayout();
    }

    #endregion

    #region Band layout

    public void InitializeBandViewModel(BandViewModel bandViewModel)
    {
        // The designed size comes from the layout's band size. The actual Width and Height set
        // later by ComputeBandAndLabelBounds come from the player's sizes that include margins.
        bandViewModel.DesignedWidth = Layout.BandWidth;
        bandViewModel.DesignedHeight = Layout.BandHeight;
    }


    public bool HandleCreationRequest(BandCreationRequest request)
    {
        ComputeBandAndLabelBounds(request.BandViewModel);

        return UpdateBandPosition(request);
    }


    public bool HandleUpdateRequest(BandUpdateRequest request)
    {
        ComputeBandAndLabelBounds(request.BandViewModel);
        // An update to the first band (empty previous bounds) keeps its current Left and Top and
        // always reports that it fits.
        if (request.PrevBounds.IsEmpty)
        {
            return true;
        }
        return UpdateBandPosition(request);
    }

    private void ComputeBandAndLabelBounds(BandViewModel band)
    {
        // Width is the same for every band, while height depends on the band type.
        band.Width = Player.BandWidthIncludingMargin;
        band.Height = Player.BandHeightIncludingMargin(band.BandType);

        var verticalLabels = new List<LabelViewModel>();
        
        // track amount of overflow across label heights...
        double maxLabelOverflow = double.NegativeInfinity;
        // Overflow is capped at the space left in the container. If the container has not been
        // measured (height 0 or less), there is no cap.
        double maxOverflow = PageContainer.ActualHeight > 0 ? 
            PageContainer.ActualHeight - band.Height : 
            double.MaxValue;

        foreach (var label in band.AllLabelViewModels)
        {
            label.ComputeHorizontalBounds(band);

            // vertical-size labels affect entire band height...
            if (label.SizeBehavior == TextSizeBehavior.FixedHeightAndMaxWidth)
            {
                label.ComputeVerticalBounds(band, Measurer, 0);

                var labelOverflow = label.Height - label.DesignedHeight;
                // A label with an empty value also counts when it is shorter than designed, so the
                // band can shrink. For example, designed 40 and measured 25 gives -15; if that is
                // the largest value, the band loses 15.
                if (labelOverflow > 0 || string.IsNullOrEmpty(label.FieldDataValue))
                {
                    maxLabelOverflow = Math.Max(maxLabelOverflow, labelOverflow);
                    // Example: a container of 500 and a band of 450 cap the growth at 50, so a
                    // label overflow of 80 becomes 50.
                    maxLabelOverflow = Math.Min(maxLabelOverflow, maxOverflow);
                }
            }
            else
            {
                verticalLabels.Add(label);
            }
        }

        double yOffset = 0;
        // This holds only if at least one fixed-height label qualified; otherwise the band keeps
        // its computed height and the offset stays 0.
        if (maxLabelOverflow > double.NegativeInfinity)
        {
            band.Height += maxLabelOverflow;
            // The other labels shift down by the same amount the band grew, which keeps
            // bottom-aligned labels at the bottom.
            yOffset = maxLabelOverflow;
        }

        // Must do this after determining the max overflow among labels (if any), in case non-vertical sizing labels are bottom-aligned
        foreach (var label in verticalLabels)
        {
            label.ComputeVerticalBounds(band, Measurer, yOffset);
        }
    }

    private bool UpdateBandPosition(BandRequest request)
    {
        // Left and Top are assigned even when the band does not fit; the caller decides what to do
        // from the return value.
        bool fits = GetBandPosition(request, out double left, out double top);
        request.BandViewModel.Left = left;
        request.BandViewModel.Top = top;
        return fits;
    }

    protected virtual bool GetBandPosition(BandRequest request, out double left, out double top)
    {
        bool isMultiColumn = Layout.BandTransverseLayoutBehavior == LiveDataBandTransverseLayoutBehavior.DesignedSizeTile || Layout.BandTransverseLayoutBehavior == LiveDataBandTransverseLayoutBehavior.DesignedSizeTileHorizontal;

        // An empty previous bound marks the first band on the page, which starts at the title gap
        // and the left margin.
        bool isFirstBand = request.PrevBounds.IsEmpty;
        if (isFirstBand)
        {
            top = TopMargin;
            left = Layout.LeftMargin;
        }
        else
        {
            // Horizontal tiling fills rows, placing the next band in the same row one
            // band-plus-margin to the right.
            if (Layout.BandTransverseLayoutBehavior == LiveDataBandTransverseLayoutBehavior.DesignedSizeTileHorizontal)
            {
                top = request.PrevBounds.Top;
                left = NextColumnLeft(request.PrevBounds.Left);
            }
            else
            {
                top = request.PrevBounds.Bottom;
                left = request.PrevBounds.Left;
            }

            // A requested new tile breaks the flow. Vertical tiling starts the next column at the
            // top, and horizontal tiling starts a new row under the previous band at the left
            // margin.
            if (request.WantNewTile && isMultiColumn)
            {
                if (Layout.BandTransverseLayoutBehavior == LiveDataBandTransverseLayoutBehavior.DesignedSizeTile)
                {
                    top = TopMargin;
                    left = NextColumnLeft(left);
                }
                else
                {
                    top = request.PrevBounds.Bottom;
                    left = Layout.LeftMargin;
                }
            }
        }

        bool fits;
        // Fit is checked along the flow direction: width for horizontal tiling, height for
        // everything else.
        if (Layout.BandTransverseLayoutBehavior == LiveDataBandTransverseLayoutBehavior.DesignedSizeTileHorizontal)
        {
            fits = LeftFits(left);
        }
        else
        {
            fits = TopFits(top, request.BandViewModel.Height);
        }
        // A band that does not fit gets exactly one retry in the next column or row. The first
        // band and single-column layouts never retry, and DidTile is set only when the retry fits.
        if (!fits && !isFirstBand && isMultiColumn)
        {
            if (Layout.BandTransverseLayoutBehavior == LiveDataBandTransverseLayoutBehavior.DesignedSizeTile)
            {
                top = TopMargin;
                left = NextColumnLeft(left);
                fits = LeftFits(left);
            }
            else
            {
                top = request.PrevBounds.Bottom;
                left = Layout.LeftMargin;
                fits = TopFits(top, request.BandViewModel.Height);
            }
            if (fits)
            {
                request.DidTile = true;
            }
        }

        return fits;
    }

    private bool LeftFits(double left)
    {
        // The check uses the band width without margin, while NextColumnLeft steps by the width
        // with margin. Example: a width of 1000, a band of 300 and a left of 700 give 1000 <=
        // 1000, which fits.
        return left + Player.BandWidth <= PageContainer.ActualWidth;
    }

    private bool TopFits(double top, double bandHeight)
    {
        return top + bandHeight <= PageContainer.ActualHeight;
    }

    private double NextColumnLeft(double left)
    {
        return left + Player.BandWidthIncludingMargin;
    }

    /// <summary>
    /// Bands start below the layout's title gap rather than at zero.
    /// </summary>
    protected int TopMargin => Layout.TitleGapHeight;
    #endregion Band layout

    public void AddBand(BandCreationRequest request)
    {
        // Does nothing when no page is being managed, unlike the page accessors below, which
        // throw.
        PageArranger?.CreateBand(request);
    }

    /// <summary>
    /// Gets or sets a value indicating whether this page's bands are visible.
    /// </summary>
    /// <value><c>true</c> if this page's bands are visible; otherwise, <c>false</c>.</value>
    public bool IsPageActive
    {
        get
        {
            // Throws InvalidOperationException if ManagePage has not been called.
            AssertIsManagingPage();
            return PageArranger!.Page.IsActive;
        }
        set
        {
            AssertIsManagingPage();
            PageArranger!.Page.IsActive = value;
        }
    }

    public double PageExtent(DimensionComputer dimensions)
    {
        AssertIsManagingPage();
        return dimensions.ExtentValue(PageArranger!.Page);
    }

    public double PageActualExtent(DimensionComputer dimensions)
    {
        AssertIsManagingPage();
        return dimensions.ActualExtentValue(PageArranger!.Page);
    }

    public IEnumerable<IBand> PageAllBands
    {
        get
        {
            AssertIsManagingPage();
            return PageArranger!.AllBands;
        }
    }

    public IEnumerable<IBand> PageItemBands
    {
        get
        {
            AssertIsManagingPage();
            return PageArranger!.ItemBands;
        }
    }

    public void UpdatePageValues(int startIndex, int eventCount, LiveDataContainer container, VariableSetEventArgs variableSetEventArgs)
    {
        AssertIsManagingPage();
        PageArranger!.UpdatePageValues(startIndex, eventCount, container, variableSetEventArgs);
    }

    public void ClearPage()
    {
        PageArranger?.ClearPage();
    }

    #region Dispose

    public bool IsDisposed { get; private set; }
    /// <summary>
    /// The finalizer passes false so that it does not touch the managed arranger or measurer.
    /// </summary>
    ~FreeFormLayoutHandler()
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
        // Repeated Dispose calls return here without doing anything.
        if (IsDisposed)
        {
            return;
        }

        if (disposing)
        {
            if (PageArranger != null)
            {
                // The handler is unhooked before disposing, so the arranger stops calling back
                // into this handler.
                PageArranger.BandsChanged -= PageArranger_BandsChanged;
                PageArranger.Dispose();
            }
            (Measurer as IDisposable)?.Dispose();
        }
        // This is set on both the finalizer path and the Dispose path.
        IsDisposed = true;
    }

    #endregion Dispose
}
