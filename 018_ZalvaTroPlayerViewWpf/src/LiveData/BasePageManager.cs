/*
 * Base for live data page managers that build pages inside a canvas and flip between them. Each
 * page comes from CreateLayoutHandler, which pairs a FreeFormLayoutHandler with a WpfLiveDataPage
 * in a dictionary so panels, dimensions and fade opacity can be reached from the handler.
 * PrepareCurrentPage defers a request while a page gesture is captured. The deferred request is
 * replayed after CurrentPageReady, PageGestureCompleted or PageGestureCanceled is raised.
 * Subclasses implement HandlePreparePageRequest and override the gesture hooks, while the base
 * keeps highlighting and the visible band count in step with the view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using ZalvaTro.Contracts.Gestures;
using ZalvaTro.Download.Context;
using ZalvaTro.PlayerViewWpf.Gestures;

using ContentManager.DataModel;
using Signage.LiveData;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
  internal abstract class BasePageManager : IDisposable
  {
    #region Construction

    public BasePageManager(LiveDataPlayerView playerView, Canvas pageContainerElement)
    {
      if(playerView == null)
      { throw new ArgumentNullException(nameof(playerView)); }

      if(pageContainerElement == null)
      { throw new ArgumentNullException(nameof(pageContainerElement)); }

      _playerView                 = playerView;

      // PageContainerPanel casts this wrapper's Element back to Panel, so the wrapped canvas is
      // the container that pages are added to.
      _pageContainer              = new WpfPageContainer(pageContainerElement);

      // Both bindings are created once and shared by every element passed to
      // BindElementSizeToPageContainer, so those elements track the container's actual size.
      _pageContainerActualWidthBinding  = new Binding()
      {
        Source = pageContainerElement,
        Path   = new PropertyPath(FrameworkElement.ActualWidthProperty),
      };

      _pageContainerActualHeightBinding  = new Binding()
      {
        Source = pageContainerElement,
        Path   = new PropertyPath(FrameworkElement.ActualHeightProperty),
      };

      // Unsubscribed in Dispose(true).
      ViewModel.PropertyChanged += ViewModel_PropertyChanged;
    }

    #endregion Construction

    #region Members related to New Page Handling

    protected LiveDataPlayerView PlayerView
    { get { return _playerView; } }

    protected LiveDataPlayer Player
    { get { return _playerView.TypedPlayer; } }

    protected LiveDataViewModel ViewModel
    { get { return _playerView.ViewModel; } }

    private Panel PageContainerPanel
    { get { return (Panel)_pageContainer.Element; } }

    protected void AddLayoutToPageContainer(FreeFormLayoutHandler layout)
    {
      // The layout must come from CreateLayoutHandler, because only registered handlers have a
      // page panel.
      var layoutPanel = PagePanelFromLayout(layout);
      AddElementToPageContainer(layoutPanel);
    }

    protected void AddElementToPageContainer(UIElement element)
    {
      var panel = PageContainerPanel;
      panel.Children.Add(element);
    }

    protected void BindLayoutToPageContainer(FreeFormLayoutHandler layout)
    {
      var layoutPanel = PagePanelFromLayout(layout);
      BindElementSizeToPageContainer(layoutPanel);
    }

    protected void BindElementSizeToPageContainer(FrameworkElement element)
    {
      // A binding is set only where none exists, so an element already bound, including by an
      // earlier call, keeps its binding and repeated calls change nothing.
      if(element.GetBindingExpression(FrameworkElement.WidthProperty) == null)
      { element.SetBinding(FrameworkElement.WidthProperty, _pageContainerActualWidthBinding); }

      if(element.GetBindingExpression(FrameworkElement.HeightProperty) == null)
      { element.SetBinding(FrameworkElement.HeightProperty, _pageContainerActualHeightBinding); }
    }

    public bool IsPageGestureCaptured { get; protected set; }

    /// <summary>
    /// By default busy means a page gesture is captured; subclasses may add further conditions.
    /// </summary>
    public virtual bool IsBusy
    { get { return IsPageGestureCaptured; } }

    /// <summary>
    /// To be called before every potential flip to a new page.  Causes any
    /// pending requests to be honored.
    /// </summary>
    /// <returns>
    /// true if the request to prepare the next page has been processed immediately.
    /// </returns>
    public bool PrepareCurrentPage()
    {
      // Example: during a captured swipe a request sets the pending flag and returns false; later
      // OnPageGestureCompleted calls ExecutePendingPageRequest, which re-enters here and prepares
      // the page once no longer busy.
      if(IsBusy)
      {
        _hasPendingPageRequest = true;
        return false;
      }
      else
      {
        _hasPendingPageRequest = false;
        HandlePreparePageRequest();
        return true;
      }
    }

    protected abstract void HandlePreparePageRequest();

    private void ExecutePendingPageRequest()
    {
      if(_hasPendingPageRequest)
      {
        // The flag is cleared before the retry, so a still-busy manager sets it again instead of
        // looping.
        _hasPendingPageRequest = false;
        PrepareCurrentPage();
      }
    }

    /// <summary>
    /// Call to cancel any pending page requests.
    /// </summary>
    public void CancelPendingPageRequest()
    {
      _hasPendingPageRequest = false;
    }

    /// <summary>
    /// Creates a <see cref="FreeFormLayoutHandler"/> managing a new page and registers it.
    /// </summary>
    protected FreeFormLayoutHandler CreateLayoutHandler()
    {
      var page = new WpfLiveDataPage();

      var layout = PlayerView.CreateLayoutHandlerManagingPage(page);
      // Unsubscribed in DisposeLayoutHandler; registration also applies the current fade opacity
      // to the new page.
      layout.PageArrangerChangedBands += LayoutHandler_PageArrangerChangedBands;
      RegisterLayoutHandler(layout, page);

      return layout;
    }

    void LayoutHandler_PageArrangerChangedBands(object sender, EventArgs e)
    {
      // Only band changes on the current page alter the visible count; other registered handlers
      // are ignored.
      if(ReferenceEquals(sender, CurrentPageLayout))
        UpdateVisibleItemBandCount();
    }

    protected void PopulateCurrentPage()
    {
      var opr = ViewModel.CreateBandLayoutOperation();
      // Fills the current layout with bands starting at the view model's DataIndex. The count and
      // highlighting that follow both depend on the bands produced here.
      opr.LayOutBandsForward(ViewModel.DataIndex, -1, CurrentPageLayout);

      UpdateVisibleItemBandCount();

      UpdatePageHighlightedIndex(CurrentPageLayout, ViewModel.DataIndex);
    }

    protected void UpdateVisibleItemBandCount()
    {
      // Zero when there is no current page, otherwise the number of item bands on it.
      this.ViewModel.VisibleItemBandCount = (CurrentPageLayout is null) ? 0 : CurrentPageLayout?.PageItemBands.Count() ?? 0;
    }

    public virtual void HandleVariableChanged(VariableSetEventArgs e)
    {
      if(CurrentPageLayout != null)
      {
        // Variable changes arriving without a current page are ignored.
        ViewModel.UpdatePageValues(CurrentPageLayout, e);

        UpdatePageHighlightedIndex(CurrentPageLayout, ViewModel.DataIndex);
      }
    }

    #endregion Members related to New Page Handling

    #region Data Handling

    private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // The property is matched by its string name, so only HighlightedIndices changes trigger a
      // refresh.
      if(e.PropertyName == "HighlightedIndices" && CurrentPageLayout != null)
      { UpdatePageHighlightedIndex(CurrentPageLayout, ViewModel.DataIndex); }
    }

    protected void UpdatePageHighlightedIndex(FreeFormLayoutHandler layoutHandler, int dataIndex)
    {
      var highlightedIndices = ViewModel.HighlightedIndices;
      // Item bands receive consecutive data indices: with dataIndex 10 and three item bands they
      // get 10, 11 and 12.
      foreach(var bandViewModel in layoutHandler.PageItemBands.Select(band => band.ViewModel))
      {
        bandViewModel.UpdateHighlightedIndex(dataIndex, highlightedIndices);
        dataIndex++;
      }
    }

    #endregion Data Handling

    #region Event Notifications

    /// <summary>
    /// Raise when the current page is ready for presentation to the viewer.
    /// </summary>
    public event EventHandler CurrentPageReady;

    protected virtual void OnCurrentPageReady(EventArgs e)
    {
      // The pending request is replayed only after subscribers have run, so they see the ready
      // page before the next preparation starts.
      CurrentPageReady?.Invoke(this, e);

      ExecutePendingPageRequest();
    }

    public event EventHandler PageGestureCompleted;

    protected virtual void OnPageGestureCompleted(EventArgs e)
    {
      PageGestureCompleted?.Invoke(this, e);

      ExecutePendingPageRequest();
    }

    public event EventHandler PageGestureCanceled;

    protected virtual void OnPageGestureCanceled(EventArgs e)
    {
      PageGestureCanceled?.Invoke(this, e);

      ExecutePendingPageRequest();
    }

    #endregion Event Notifications

    #region Gesture Handling

    public void StartGesture(IGestureStartInfo info)
    { HandleGestureStarted(info); }

    protected virtual void HandleGestureStarted(IGestureStartInfo info)
    {
      // While busy the start info is completed at once; otherwise the base does nothing with it.
      if(IsBusy)
      { info.Complete(); }
    }

    public void CapturePageGesture()
    {
      // The flag is set before the hook runs, so overrides already see IsBusy as true.
      IsPageGestureCaptured = true;
      HandlePageGestureCaptured();
    }

    protected virtual void HandlePageGestureCaptured()
    { }

    protected virtual void ReleasePageGesture()
    {
      // Releasing does not replay a pending request; that happens only through the On
      // notifications above.
      IsPageGestureCaptured = false;
    }

    public void ProgressGesture(GestureProgressEventArgs e)
    { HandleGestureProgress(e); }

    protected virtual void HandleGestureProgress(GestureProgressEventArgs e)
    { }

    public bool CompleteGesture(GestureCompletedEventArgs e)
    { return HandleGestureCompleted(e); }

    /// <summary>
    /// Returning false means this manager did not handle the completed gesture.
    /// </summary>
    protected virtual bool HandleGestureCompleted(GestureCompletedEventArgs e)
    { return false; }

    public void CancelGesture(GestureCanceledEventArgs e)
    { HandleGestureCanceled(); }

    protected virtual void HandleGestureCanceled()
    { }

    #endregion Gesture Handling

    #region Pre-load Page Indexing

    /// <summary>
    /// Returns the <see cref="Panel"/> for the provided layout handler.
    /// </summary>
    /// <param name="layoutHandler">The <see cref="FreeFormLayoutHandler"/> storing the target page for the layout.</param>
    /// <returns>The page's <see cref="Panel"/> object.</returns>
    protected Panel PagePanelFromLayout(FreeFormLayoutHandler layoutHandler)
    {
      var page = PageFromLayout(layoutHandler);
      return page?.Panel;
    }

    private WpfLiveDataPage PageFromLayout(FreeFormLayoutHandler layoutHandler)
    {
      // Returns null for a null handler or one that was never registered or has been unregistered.
      if(layoutHandler is null || !_handlersAndPages.TryGetValue(layoutHandler, out var resultsPage))
        return null;
      return resultsPage;
    }

    /// <summary>
    /// Clears the height and width of the page.
    /// </summary>
    /// <param name="layoutHandler">The <see cref="FreeFormLayoutHandler"/> storing the target page for the layout.</param>
    protected void ClearPageDimensions(FreeFormLayoutHandler layoutHandler)
    {
      var page = PageFromLayout(layoutHandler);
      if (page != null)
      {
        page.ClearHeight();
        page.ClearWidth();
      }
    }

    private void RegisterLayoutHandler(FreeFormLayoutHandler layoutHandler, WpfLiveDataPage page)
    {
      // A repeated registration is ignored, so the first page paired with a handler stays.
      if(!_handlersAndPages.ContainsKey(layoutHandler))
      {
        _handlersAndPages[layoutHandler] = page;
        UpdateRegisteredPage(page);
      }
    }

    private void UnregisterLayoutHandler(FreeFormLayoutHandler layoutHandler)
    {
      _handlersAndPages.Remove(layoutHandler);
    }

    private void UpdateRegisteredPages()
    {
      foreach(var page in _handlersAndPages.Values)
      { UpdateRegisteredPage(page); }
    }

    private void UpdateRegisteredPage(WpfLiveDataPage page)
    {
      page.FadeOpacity = _fadeOpacity;
    }

    public int IndexOfItemBandOnCurrentPage(FrameworkElement bandPanel)
    { return IndexOfItemBandPanel(bandPanel, CurrentPageLayout); }

    /// <summary>
    /// Returns the position of the panel among the page's item bands, matched by reference, or -1
    /// when it is absent or the handler has no page.
    /// </summary>
    private int IndexOfItemBandPanel(FrameworkElement bandPanel, FreeFormLayoutHandler layoutHandler)
    {
      var page = PageFromLayout(layoutHandler);
      if(page != null)
      {
        int index = 0;
        foreach(var band in page.WpfItemBands)
        {
          if(ReferenceEquals(band.Panel, bandPanel))
          { return index; }

          index++;
        }
      }

      return -1;
    }

    #endregion Pre-load Page Indexing

    /// <summary>
    /// Perform the update of all values in the <see cref="CurrentPageLayout"/>
    /// without advancing to another page.
    /// </summary>
    public void UpdateCurrentPageValues()
    {
      if(CurrentPageLayout != null)
      { ViewModel.UpdatePageValues(CurrentPageLayout); }
    }

    public IEnumerable<IBand> CurrentPageAllBands
    {
      get
      {
        if(CurrentPageLayout != null)
        { return CurrentPageLayout.PageAllBands; }
        else
        { return Enumerable.Empty<IBand>(); }
      }
    }

    public IEnumerable<IBand> CurrentPageItemBands
    {
      get
      {
        if(CurrentPageLayout != null)
        { return CurrentPageLayout.PageItemBands; }
        else
        { return Enumerable.Empty<IBand>(); }
      }
    }

    protected FreeFormLayoutHandler CurrentPageLayout { get; set; }

    public bool HasCurrentPage
    { get { return CurrentPageLayout != null; } }

    public double FadeOpacity
    {
      get { return _fadeOpacity; }
      set
      {
        // Example: 1.4 is clamped to 1 and -0.2 to 0; pages are updated only when the clamped
        // value differs from the stored one.
        if(value > 1)
        { value = 1; }
        else if(value < 0)
        { value = 0; }

        if(_fadeOpacity != value)
        {
          _fadeOpacity = value;
          UpdateRegisteredPages();
        }
      }
    }

    #region Dispose

    public bool IsDisposed { get; private set; }

    ~BasePageManager()
    { Dispose(false); }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if(IsDisposed)
      { return; }

      if(disposing)
      {
        // Stops highlight refreshes triggered by the view model once disposal begins.
        ViewModel.PropertyChanged -= ViewModel_PropertyChanged;

        //  Do this dirty little dance because DisposeLayoutHandler is an
        //  overridable method which makes it possible for CurrentPageLayout
        //  to potentially have its value changed during the course of
        //  the DisposeLayoutHandler execution otherwise.

        var currLayout = CurrentPageLayout;
        CurrentPageLayout = null;
        if (currLayout != null)
          DisposeLayoutHandler(currLayout);
      }

      IsDisposed = true;
    }

    protected virtual void DisposeLayoutHandler(FreeFormLayoutHandler layoutHandler)
    {
      // Overrides must call this base to unsubscribe, unregister and dispose the handler.
      layoutHandler.PageArrangerChangedBands -= LayoutHandler_PageArrangerChangedBands;

      UnregisterLayoutHandler(layoutHandler);

      layoutHandler.Dispose();
    }

    #endregion Dispose

    #region Fields

    readonly private LiveDataPlayerView _playerView;

    readonly private WpfPageContainer _pageContainer;

    readonly private Binding _pageContainerActualWidthBinding;

    readonly private Binding _pageContainerActualHeightBinding;

    /// <summary>
    /// Entries are added by RegisterLayoutHandler and removed only by UnregisterLayoutHandler.
    /// </summary>
    readonly private Dictionary<FreeFormLayoutHandler, WpfLiveDataPage> _handlersAndPages = new Dictionary<FreeFormLayoutHandler, WpfLiveDataPage>();

    /// <summary>
    /// Set when a prepare request arrives while busy, and cleared when it is replayed or cancelled.
    /// </summary>
    private bool _hasPendingPageRequest;

    /// <summary>
    /// Pages start fully opaque until FadeOpacity is changed.
    /// </summary>
    private double _fadeOpacity = 1.0;

    #endregion Fields
  }
}
