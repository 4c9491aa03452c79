using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using static Logging;
using ZalvaTro.PlayerViewWpf.Bindings;
using ZalvaTro.PlayerViewWpf.Controls;
using ZalvaTro.PlayerViewWpf.Gestures;
using ZalvaTro.PlayerViewWpf.Performers;
using Signage;
using Signage.Image;
using Signage.Regions;
using Signage.Templates;
using ZalvaTro.Contracts.Base.Controls;
using ZalvaTro.Contracts.Gestures;
using ZalvaTro.Contracts.PlayerViews;
using ZalvaTro.Contracts.Players;

namespace ZalvaTro.PlayerViewWpf
{
  /// <summary>
  /// Implements a Wpf UIElement that represents a TemplatePlayer runtime object by containing a rendered RegionPlayerView for each
  /// RegionPlayer that the TemplatePlayer ran during its lifecycle.
  /// </summary>
  public class TemplatePlayerView : PilePanel, IPlayerView, ITemplatePlayerView
  {
    #region Template Dependency Properties


    /// <summary>
    /// Identifies the TemplateView attached property, which associates a FrameworkElement to its TemplatePlayerView.
    /// </summary>
    public static readonly DependencyProperty TemplateViewProperty = DependencyProperty.RegisterAttached(
      "TemplateView",
      typeof(TemplatePlayerView),
      typeof(FrameworkElement),
      new UIPropertyMetadata((object)null)
    );


    /// <summary>
    /// Gets the TemplatePlayerView which owns element.
    /// </summary>
    /// <param name="obj">The FrameworkElement whose TemplatePlayerView to retrieve.</param>
    [AttachedPropertyBrowsableForType(typeof(FrameworkElement))]
    public static TemplatePlayerView GetTemplateView(FrameworkElement obj)
    {
      return (TemplatePlayerView)obj.GetValue(TemplateViewProperty);
    }


    /// <summary>
    /// Specifies the TemplatePlayerView for element.
    /// </summary>
    /// <param name="obj">The FrameworkElement to associate to a TemplatePlayerView.</param>
    /// <param name="value">The TemplatePlayerView.</param>
    public static void SetTemplateView(FrameworkElement obj, TemplatePlayerView value)
    {
      obj.SetValue(TemplateViewProperty, value);
    }


    #endregion // Template Dependency Properties

    #region Fields

    private readonly Canvas _canvas;

    private readonly TemplatePlayer _templatePlayer;

    private readonly TransitionData _fadeOutData;

    private PlayerViewTransition _fadeOut;

    private readonly IContentPlayerViewCreator _creator;

    private readonly List<RegionPlayerViewController> _regionControllers = new List<RegionPlayerViewController>();

    #endregion // Fields

    #region Constructor

    /// <summary>
    /// Creates a TemplatePlayerView with templatePlayer as its Player.
    /// </summary>
    public TemplatePlayerView(TemplatePlayer templatePlayer, IContentPlayerViewCreator creator)
    {
      if (templatePlayer == null)
        throw new ArgumentNullException("templatePlayer");

      if (creator == null)
        throw new ArgumentNullException("creator");

      _templatePlayer = templatePlayer;
      _creator = creator;

      // The view registers itself as its own TemplateView so lookups from this element and its
      // descendants that read the attached value resolve to this instance.
      TemplatePlayerView.SetTemplateView(this, this);

      // Clipping is skipped when the GPU workaround disables it, so content may then draw past the
      // layout bounds.
      if (!GpuIssueWorkaround.IsClippingDisabled)
        ClipToBounds = true;

      _canvas = new Canvas();

      if (!GpuIssueWorkaround.IsClippingDisabled)
        _canvas.ClipToBounds = true;

      // The canvas is marked pilable so the PilePanel stacks it over the full area; region views
      // and any input control are added to this canvas, not to the panel itself.
      PilePanel.SetPilable(_canvas, true);
      Children.Add(_canvas);

      // Size comes from the runtime properties and is kept in sync by
      // RuntimeProperties_PropertyChanged, not by layout.
      Width = RuntimeProperties.Width;
      Height = RuntimeProperties.Height;

      // The background color follows BackgroundColorArgb on the player until a background image
      // replaces Background with its own brush.
      SetBinding(BackgroundProperty, new Binding("BackgroundColorArgb") { Source = templatePlayer, Converter = Bindings.ColorConverter.Instance });

      templatePlayer.Disposed += TemplatePlayer_Disposed;
      templatePlayer.RegionPlayerAdded += TemplatePlayer_RegionPlayerAdded;
      templatePlayer.RegionPlayerRemoved += TemplatePlayer_RegionPlayerRemoved;
      templatePlayer.TransitioningOut += TemplatePlayer_TransitioningOut;

      RuntimeProperties.PropertyChanged += RuntimeProperties_PropertyChanged;

      // Regions that already exist when the view is built get views here; later ones arrive
      // through RegionPlayerAdded, which is subscribed just above so none are missed.
      foreach (RegionPlayer regionPlayer in templatePlayer.RegionPlayers)
        AddRegionPlayerView(regionPlayer);

      RetrieveBackgroundMedia(templatePlayer.ScheduledTemplate.Template.BackgroundUrl);

      // Only fade transitions are kept; any other out-transition leaves _fadeOutData null, and
      // TransitioningOut is then forwarded to listeners instead of fading here.
      TransitionData fadeOutData = templatePlayer.ComputeOutTransitionData();
      if ((fadeOutData != null) && fadeOutData.IsFade)
        _fadeOutData = fadeOutData;
    }

    #endregion // Constructor

    #region Properties

    /// <summary>
    /// Reads through Player, so it needs _templatePlayer assigned first; the constructor sets it
    /// before the first use.
    /// </summary>
    private TemplatePlayerPropertySet RuntimeProperties
    {
      get { return Player.RuntimeProperties; }
    }


    /// <summary>
    /// Only Width and Height are mirrored; other property changes are ignored.
    /// </summary>
    private void RuntimeProperties_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      TemplatePlayerPropertySet props = (TemplatePlayerPropertySet)sender;

      switch (e.PropertyName)
      {
        case nameof(TemplatePlayerPropertySet.Width):
          Width = props.Width;
          break;

        case nameof(TemplatePlayerPropertySet.Height):
          Height = props.Height;
          break;
      }
    }

    #endregion // Properties

    #region Background

    /// <summary>
    /// Nothing is requested when the URL is empty or cannot be downloaded in this context, and the
    /// template background color stays in place.
    /// </summary>
    private void RetrieveBackgroundMedia(DynamicUrl bgUrl)
    {
      IPlayerContext context = Player.Context;

      if ((!DynamicUrl.IsNullOrEmpty(bgUrl)) && DynamicUrlUtil.CanDownload(bgUrl, context))
      {
        if (IO.IsFlashFile(bgUrl.Path))
        {
          Logging.Logger.Warn("Flash backgrounds are not supported in this player.");
          return;
        }

        // The request asks for the player's original size, truncated to whole pixels, e.g. 1920.7
        // by 1080.2 becomes 1920 by 1080.
        var size = new SizeI((int)Player.OriginalWidth, (int)Player.OriginalHeight);

        StrategyInfo strategyInfo = StrategyInfo.AnyWithSize(size);

        ICachedDocumentRequester requester = Settings.DownloadService;

        CachedDocumentRequest request = requester.RequestCachedDocument(bgUrl, context, strategyInfo);

        // The callback may run on a worker thread; BackgroundMediaRetrieved marshals to the UI
        // thread before touching the view.
        request.RetrieveOnceAsync(BackgroundMediaRetrieved);
      }
    }


    private int _backgroundMediaPlayCount;

    private ImageSequenceFrameRate _backgroundMediaFrameRate = ImageSequenceFrameRate.Fps30;

    private CachedDocument _backgroundMedia;

    /// <summary>
    /// Holds at most one cached document; replacing it releases the previous one, and the same
    /// instance is never released twice.
    /// </summary>
    private void SetBackgroundMedia(CachedDocument value)
    {
      if (_backgroundMedia == value)
        return;

      CachedDocument previous = _backgroundMedia;
      _backgroundMedia = value;

      if (previous != null)
        previous.Release();
    }


    private void BackgroundMediaRetrieved(CachedDocument cachedMedia, Exception error)
    {
      if (IsDisposed)
        return;

      // On a failed retrieve the error is logged and the current background is left unchanged.
      if (!cachedMedia.HasContent)
      {
        Logging.Logger.Error("TemplatePlayerView: Error retrieving background media at \"" + cachedMedia.DynamicUrl + "\".", error);
        return;
      }

      // Callbacks off the UI thread are posted to the dispatcher, so the handler re-checks
      // IsDisposed in case the view was disposed meanwhile.
      if (!CheckAccess())
      {
        Dispatcher.BeginInvoke(new Action<CachedDocument>(HandleBackgroundMediaRetrieved), cachedMedia);
      }
      else
      {
        HandleBackgroundMediaRetrieved(cachedMedia);
      }
    }


    private void HandleBackgroundMediaRetrieved(CachedDocument cachedMedia)
    {
      if (IsDisposed)
        return;

      // The retrieved document becomes the held one even when it only refers to other content,
      // releasing whatever was held before.
      SetBackgroundMedia(cachedMedia);

      // A content strategy means the document describes other content: its loop count and frame
      // rate are read from this URL, then the referenced content is fetched and handled on a later
      // pass.
      if (cachedMedia.HasContent)
      {
        var strategy = cachedMedia.Strategy as ContentStrategy;
        if (strategy != null)
        {
          Content content = strategy.RefedContent;

          var decoder = new ImageSequenceDecoder(Player.Context);
          int? loops = decoder.LoopCountFromUrl(cachedMedia.DynamicUrl);
          if (loops.HasValue)
            _backgroundMediaPlayCount = loops.Value;

          ImageSequenceFrameRate? frameRate = decoder.FrameRateFromUrl(cachedMedia.DynamicUrl);
          if (frameRate.HasValue)
            _backgroundMediaFrameRate = frameRate.Value;

          // Loop count and frame rate stay in the fields, so the referenced media fetched here
          // picks them up when its renderer is created.
          RetrieveBackgroundMedia(content.DynamicUrl);

          return;
        }
      }

      // Any earlier renderer is torn down before either a new renderer or an image brush takes
      // over, so two backgrounds never play at once.
      DisposeBackgroundRenderer();

      if (cachedMedia.Strategy is FileStrategy)
      {
        // A file is played as video or image sequence with the stored loop count and frame rate;
        // anything else becomes an image brush.
        _backgroundRenderer = MediaComponent.CreateVideoOrImageSequence(this, cachedMedia.LocalPath, VideoPlayerType.Default);
        _backgroundRenderer.Owner = this;
        _backgroundRenderer.MaxPlayCount = _backgroundMediaPlayCount;
        _backgroundRenderer.FrameRate = _backgroundMediaFrameRate;
        _backgroundRenderer.ScaleMode = ImageScaleMode.UniformFill;
        _backgroundRenderer.Failed += BackgroundRenderer_Failed;

        // Settings and the Failed handler are applied before Initialize and Play so they take
        // effect from the first frame.
        _backgroundRenderer.Initialize();
        _backgroundRenderer.Play();
      }
      else
      {
        Background = CachedImageToBrushConverter.BrushFromImage(cachedMedia, CachedImageType.TemplateBackground);
      }
    }


    private static void BackgroundRenderer_Failed(object sender, FieldEventArgs<Exception> e)
    {
      Logging.Logger.Warn("TemplatePlayerView: BackgroundRenderer failed.", e.Value);
    }


    private MediaComponent _backgroundRenderer;


    /// <summary>
    /// The field is cleared before disposing, so layout and rendering, which read the field, never
    /// see a disposed renderer.
    /// </summary>
    private void DisposeBackgroundRenderer()
    {
      MediaComponent comp = _backgroundRenderer;
      _backgroundRenderer = null;

      if (comp != null)
      {
        comp.Failed -= BackgroundRenderer_Failed;
        comp.Dispose();
      }
    }

    #endregion // Background

    #region RegionControllers


    IEnumerable<IRegionPlayerView> ITemplatePlayerView.RegionViews
    {
      get
      {
        return _regionControllers.Select(controller => controller.RegionView);
      }
    }


    /// <summary>
    /// Gets the RegionPlayerViews that have been rendered by this TemplatePlayerView.
    /// </summary>
    public IEnumerable<RegionPlayerView> RegionViews
    {
      get { return _regionControllers.Select(controller => controller.RegionView); }
    }


    /// <summary>
    /// Gets the RegionPlayerViewControllers that have been rendered by this TemplatePlayerView.
    /// </summary>
    public IEnumerable<RegionPlayerViewController> RegionControllers
    {
      get { return _regionControllers; }
    }


    internal RegionPlayerViewController RegionControllerByPlayer(RegionPlayer player)
    {
      // Matches by reference on the region view's player; returns null when no controller holds
      // this player.
      return _regionControllers.FirstOrDefault(controller => controller.RegionView.Player == player);
    }

    #endregion // RegionControllers

    #region Player Triggering Methods

    private void TemplatePlayer_Disposed(object sender, EventArgs e)
    {
      Dispose();
    }


    private void TemplatePlayer_RegionPlayerAdded(object sender, FieldEventArgs<RegionPlayer> e)
    {
      AddRegionPlayerView(e.Value);
    }


    private void TemplatePlayer_RegionPlayerRemoved(object sender, FieldEventArgs<RegionPlayer> e)
    {
      RemoveRegionPlayerViewAndDispose(e.Value);
    }

    #endregion // Player Triggering Methods

    #region Region View Management

    /// <summary>
    /// Any existing view for the same player is removed and disposed first, so each player has at
    /// most one controller.
    /// </summary>
    private void AddRegionPlayerView(RegionPlayer regionPlayer)
    {
      RemoveRegionPlayerViewAndDispose(regionPlayer);

      var regionView = new RegionPlayerView(regionPlayer, this, _creator);
      regionView.ContentPlayerViewTransferred += RegionView_ContentPlayerViewTransferred;
      regionView.ContentPlayerViewChanged += RegionView_ContentPlayerViewChanged;

      var controller = new RegionPlayerViewController(regionView);
      controller.Initialize();
      controller.AddTo(_canvas);

      _regionControllers.Add(controller);

      OnRegionPlayerViewAdded(new RegionPlayerViewEventArgs(regionView));
    }


    /// <summary>
    /// Rehosts the region view in a new host. Returns a rehosting token that must be passed to <see cref="ReclaimRegionPlayer"/>.
    /// </summary>
    public object RehostRegionPlayer(RegionPlayer regionPlayer, Panel newHost)
    {
      if (regionPlayer == null)
        throw new ArgumentNullException("regionPlayer");

      if (newHost == null)
        throw new ArgumentNullException("newHost");

      RegionPlayerViewController controller = RegionControllerByPlayer(regionPlayer);

      // The view is moved only after it has left the canvas, so it is never in two panels at once.
      if ((controller != null) && controller.RemoveFrom(_canvas))
      {
        controller.AddTo(newHost);

        return CreateRehostToken(controller, newHost);
      }

      return null;
    }


    /// <summary>
    /// The token is opaque to callers; only UnpackRehostToken reads it back.
    /// </summary>
    private static object CreateRehostToken(RegionPlayerViewController controller, Panel host)
    {
      return Tuple.Create(controller, host);
    }


    /// <summary>
    /// Reclaims the region view that was rehosted by a call to <see cref="RehostRegionPlayer"/>, using the rehosting token.
    /// </summary>
    public void ReclaimRegionPlayer(object rehostToken)
    {
      RegionPlayerViewController controller;
      Panel host;
      UnpackRehostToken(rehostToken, out controller, out host);

      // A view no longer in the recorded host is an error, since adding it back to the canvas
      // could leave it in two parents.
      if (!controller.RemoveFrom(host))
      {
        throw new InvalidOperationException(string.Format(
          "{0}.{1}: controller {2} was not removed from host {3}.",
          nameof(TemplatePlayerView), "ReclaimRegionPlayer", controller, host
        ));
      }

      controller.AddTo(_canvas);
    }


    /// <summary>
    /// Null and tokens of any other type are rejected with argument exceptions.
    /// </summary>
    private static void UnpackRehostToken(object rehostToken, out RegionPlayerViewController controller, out Panel host)
    {
      if (rehostToken == null)
        throw new ArgumentNullException("rehostToken");

      var token = rehostToken as Tuple<RegionPlayerViewController, Panel>;
      if (token == null)
      {
        throw new ArgumentException("Unexpected rehostToken type: " + rehostToken.GetType());
      }

      controller = token.Item1;
      host = token.Item2;
    }


    private void RemoveRegionPlayerViewAndDispose(RegionPlayer regionPlayer)
    {
      RegionPlayerViewController controller = RegionControllerByPlayer(regionPlayer);

      // The controller is disposed only if it was still in the list, so a second removal for the
      // same player does nothing.
      if ((controller != null) && _regionControllers.Remove(controller))
      {
        controller.RemoveFrom(_canvas);
        DisposeRegionController(controller);
      }
    }

    #endregion // Region View Management

    #region RegionView Event Handling

    private void RegionView_ContentPlayerViewChanged(object sender, EventArgs e)
    {
      if (IsDisposed)
        return;

      var regionView = (IRegionPlayerView)sender;
      OnContentPlayerViewChanged(new RegionPlayerViewEventArgs(regionView));
    }


    /// <summary>
    /// Occurs when a new RegionPlayerView is added to the TemplatePlayerView.
    /// </summary>
    public event EventHandler<RegionPlayerViewEventArgs> RegionPlayerViewAdded;


    /// <summary>
    /// Raises the <see cref="RegionPlayerViewAdded"/> event.
    /// </summary>
    /// <param name="e">An <see cref="RegionPlayerViewEventArgs"/> describing the event arguments.</param>
    protected virtual void OnRegionPlayerViewAdded(RegionPlayerViewEventArgs e)
    {
      EventHandler<RegionPlayerViewEventArgs> handler = RegionPlayerViewAdded;
      if (handler != null) handler(this, e);
    }


    /// <summary>
    /// Occurs when a RegionPlayerView's ContentPlayerView changes.
    /// </summary>
    public event EventHandler<RegionPlayerViewEventArgs> ContentPlayerViewChanged;


    /// <summary>
    /// Raises the <see cref="TemplatePlayerView.ContentPlayerViewChanged"/> event.
    /// </summary>
    /// <param name="e">An <see cref="RegionPlayerViewEventArgs"/> describing the event arguments.</param>
    protected virtual void OnContentPlayerViewChanged(RegionPlayerViewEventArgs e)
    {
      EventHandler<RegionPlayerViewEventArgs> handler = ContentPlayerViewChanged;
      if (handler != null) handler(this, e);
    }


    /// <summary>
    /// After disposal region events are dropped instead of forwarded.
    /// </summary>
    private void RegionView_ContentPlayerViewTransferred(object sender, ContentPlayerViewTransferEventArgs e)
    {
      if (IsDisposed)
        return;

      OnContentPlayerViewTransferred(e);
    }


    /// <summary>
    /// Occurs when a RegionPlayerView has transferred its ContentPlayerView to another RegionPlayerView.
    /// </summary>
    public event EventHandler<ContentPlayerViewTransferEventArgs> ContentPlayerViewTransferred;


    /// <summary>
    /// Raises the <see cref="TemplatePlayerView.ContentPlayerViewTransferred"/> event.
    /// </summary>
    /// <param name="e">An <see cref="ContentPlayerViewTransferEventArgs"/> describing the event arguments.</param>
    protected virtual void OnContentPlayerViewTransferred(ContentPlayerViewTransferEventArgs e)
    {
      EventHandler<ContentPlayerViewTransferEventArgs> handler = ContentPlayerViewTransferred;
      if (handler != null) handler(this, e);
    }



    /// <summary>
    /// Occurs when the TemplatePlayer is entering the TransitioningOut stage.
    /// </summary>
    public event EventHandler<TemplatePlayerTransitionOutEventArgs> TransitioningOut;


    /// <summary>
    /// Raises the <see cref="TemplatePlayerView.TransitioningOut"/> event.
    /// </summary>
    /// <param name="e">A <see cref="TemplatePlayerTransitionOutEventArgs"/> describing the event arguments.</param>
    protected virtual void OnTransitioningOut(TemplatePlayerTransitionOutEventArgs e)
    {
      EventHandler<TemplatePlayerTransitionOutEventArgs> handler = TransitioningOut;
      if (handler != null) handler(this, e);
    }


    private void TemplatePlayer_TransitioningOut(object sender, TemplatePlayerTransitionOutEventArgs e)
    {
      if (IsDisposed)
        return;

      // With a fade configured the view runs the fade itself and does not raise TransitioningOut;
      // otherwise the event is raised on the UI thread.
      if (_fadeOutData != null)
      {
        HandlePlayerTransitioningOut(e);
      }
      else
      {
        // Ensure this event is dispatched to the UI thread.

        if (!CheckAccess())
          Dispatcher.BeginInvoke(new Action<TemplatePlayerTransitionOutEventArgs>(OnTransitioningOut), e);
        else
          OnTransitioningOut(e);
      }
    }


    private void HandlePlayerTransitioningOut(TemplatePlayerTransitionOutEventArgs e)
    {
      // Only one fader is ever created; a second TransitioningOut is logged and ignored.
      if (_fadeOut != null)
      {
        Logging.Logger.Error("TemplatePlayer_TransitioningOut: Fader already created.");
        return;
      }

      _fadeOut = new PlayerViewTransition();
      _fadeOut.Complete += FadeOut_Complete;
      _fadeOut.Progress += FadeOut_Progress;

      _fadeOut.StartOut(e.StartTimeUtc, e.Duration);
    }


    private void FadeOut_Progress(object sender, FieldEventArgs<double> e)
    {
      HandleFadeOutProgress(e.Value);
    }


    /// <summary>
    /// Progress from the playlist is applied only when this view has no fader of its own, so the
    /// two sources never drive the fade together.
    /// </summary>
    internal void HandlePlaylistFadeOutProgress(double value)
    {
      if (_fadeOut == null)
        HandleFadeOutProgress(value);
    }


    private void HandleFadeOutProgress(double value)
    {
      if (IsDisposed)
        return;

      SetBackgroundOpacity(value);

      foreach (RegionPlayerViewController regionController in _regionControllers)
      {
        regionController.HandleTemplateFadeOutProgress(value);
      }
    }


    /// <summary>
    /// Handlers are unhooked on completion, but _fadeOut stays set, so later playlist fade calls
    /// stay ignored.
    /// </summary>
    private void FadeOut_Complete(object sender, EventArgs e)
    {
      var fader = (PlayerViewTransition)sender;
      fader.Complete -= FadeOut_Complete;
      fader.Progress -= FadeOut_Progress;

      HandleFadeOutComplete();
    }


    internal void HandlePlaylistFadeOutComplete()
    {
      if (_fadeOut == null)
        HandleFadeOutComplete();
    }


    private void HandleFadeOutComplete()
    {
      if (IsDisposed)
        return;

      foreach (RegionPlayerViewController regionController in _regionControllers)
      {
        regionController.HandleTemplateFadeOutComplete();
      }
    }


    internal void HandleFadeInProgress(double value)
    {
      if (IsDisposed)
        return;

      SetBackgroundOpacity(value);

      foreach (RegionPlayerViewController regionController in _regionControllers)
      {
        regionController.HandleTemplateFadeInProgress(value);
      }
    }


    internal void HandleFadeInComplete()
    {
      if (IsDisposed)
        return;

      foreach (RegionPlayerViewController regionController in _regionControllers)
      {
        regionController.HandleTemplateFadeInComplete();
      }
    }


    /// <summary>
    /// Frozen brushes cannot be changed, so only an unfrozen background brush is faded; the
    /// renderer is faded separately.
    /// </summary>
    private void SetBackgroundOpacity(double value)
    {
      Brush background = Background;
      if ((background != null) && (!background.IsFrozen))
      {
        background.Opacity = value;
      }

      MediaComponent renderer = _backgroundRenderer;
      if (renderer != null)
      {
        renderer.Opacity = value;
      }
    }

    #endregion // RegionView Event Handling

    #region Layout and Rendering

    /// <summary>
    /// When overridden in a derived class, measures the size in layout required for child elements and determines a size for the <see cref="T:System.Windows.FrameworkElement"/>-derived class.
    /// </summary>
    /// <returns>
    /// The size that this element determines it needs during layout, based on its calculations of child element sizes.
    /// </returns>
    /// <param name="constraint">An upper limit <see cref="T:System.Windows.Size"/> that should not be exceeded.</param>
    protected override Size MeasureOverride(Size constraint)
    {
      // The background renderer is not a child element, so it is measured, arranged and rendered
      // by hand here.
      MediaComponent renderer = _backgroundRenderer;
      if (renderer != null)
        renderer.Measure(constraint);

      return base.MeasureOverride(constraint);
    }


    /// <summary>
    /// When overridden in a derived class, positions child elements and determines a size for a <see cref="T:System.Windows.FrameworkElement"/> derived class.
    /// </summary>
    /// <returns>
    /// The actual size that is used after the element is arranged in layout.
    /// </returns>
    /// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
    protected override Size ArrangeOverride(Size finalSize)
    {
      MediaComponent renderer = _backgroundRenderer;
      if (renderer != null)
        renderer.Arrange(finalSize);

      return base.ArrangeOverride(finalSize);
    }


    /// <summary>
    /// Implemented by derived classes to render one or more drawing instructions to the specified DrawingContext.
    /// </summary>
    /// <param name="dc">The DrawingContext to receive the instruction during a rendering pass.</param>
    protected override void OnRender(DrawingContext dc)
    {
      base.OnRender(dc);

      MediaComponent renderer = _backgroundRenderer;
      if (renderer != null)
      {
        // ApplyAlignment may push a transform onto the context; it is popped after rendering so
        // later drawing is unaffected.
        bool pop = renderer.ApplyAlignment(dc);

        renderer.Render(dc);

        if (pop)
          dc.Pop();
      }
    }


    #endregion // Layout and Rendering

    #region Device IO

    private FrameworkElement _currentUserInputControl;


    /// <summary>
    /// At most one input control is hosted; the field is cleared before removal so a re-entrant
    /// call sees nothing to remove.
    /// </summary>
    internal void ClearCurrentUserInputControl()
    {
      FrameworkElement ctrl = _currentUserInputControl;
      _currentUserInputControl = null;

      if ((ctrl != null) && _canvas.Children.Contains(ctrl))
      {
        _canvas.Children.Remove(ctrl);
      }
    }

    internal void RegisterUserInputControl(FrameworkElement userInputControl)
    {
      ClearCurrentUserInputControl();

      // Left and top are bound to both the canvas size and the control's own size, so the control
      // stays centered as either changes.
      var leftBinding = new MultiBinding() { Converter = new CenterControlInContainerConverter() };
      leftBinding.Bindings.Add(new Binding{ Source = _canvas, Path = new PropertyPath(FrameworkElement.ActualWidthProperty)});
      leftBinding.Bindings.Add(new Binding { RelativeSource = RelativeSource.Self, Path = new PropertyPath(FrameworkElement.ActualWidthProperty) });
      userInputControl.SetBinding(Canvas.LeftProperty, leftBinding);

      var topBinding = new MultiBinding() { Converter = new CenterControlInContainerConverter() };
      topBinding.Bindings.Add(new Binding{ Source = _canvas, Path = new PropertyPath(FrameworkElement.ActualHeightProperty)});
      topBinding.Bindings.Add(new Binding { RelativeSource = RelativeSource.Self, Path = new PropertyPath(FrameworkElement.ActualHeightProperty) });
      userInputControl.SetBinding(Canvas.TopProperty, topBinding);

      // The control is added before Focus is called, since focus needs it in the visual tree.
      _currentUserInputControl = userInputControl;
      _canvas.Children.Add(userInputControl);

      userInputControl.Focus();
    }

    #endregion // Device IO

    #region Gesture Handling

    /// <summary>
    /// Overridden to clear the current performer view when a MouseDown event happens.
    /// </summary>
    protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
    {
      ClearCurrentPerformerView();

      base.OnPreviewMouseDown(e);
    }


    /// <summary>
    /// Overridden to clear the current performer view when a TouchDown event happens.
    /// </summary>
    protected override void OnPreviewTouchDown(TouchEventArgs e)
    {
      ClearCurrentPerformerView();

      base.OnPreviewTouchDown(e);
    }


    /// <summary>
    /// Override to take gesture action.
    /// </summary>
    public virtual GestureStartedResult HandleGestureStarted(IGestureStartInfo info)
    {
      return GestureStartedResult.None;
    }


    /// <summary>
    /// Override to take gesture action.
    /// </summary>
    public virtual GestureProgressResult HandleGestureProgress(GestureProgressEventArgs e)
    {
      return GestureProgressResult.None;
    }


    /// <summary>
    /// Override to take gesture action.
    /// </summary>
    public virtual void HandleGestureCanceled(GestureCanceledEventArgs e)
    {
    }


    /// <summary>
    /// Override to take gesture action.
    /// </summary>
    public virtual void HandleGestureCompleted(GestureCompletedEventArgs e)
    {
    }

    private PopupListPerformerView _currentPerformerView;


    private void ClearCurrentPerformerView()
    {
      PopupListPerformerView view = _currentPerformerView;
      _currentPerformerView = null;
      if (view != null)
      {
        view.Dispose();
      }
    }


    /// <summary>
    /// The previous performer view is disposed first; at most one is current at a time.
    /// </summary>
    internal void RegisterPerformerView(PopupListPerformerView performerView)
    {
      ClearCurrentPerformerView();
      _currentPerformerView = performerView;
      performerView.Disposed += PerformerView_Disposed;
    }


    /// <summary>
    /// The field is cleared only if this view is still the current one, so a newer registration is
    /// kept.
    /// </summary>
    private void PerformerView_Disposed(object sender, EventArgs e)
    {
      var view = (PopupListPerformerView)sender;
      view.Disposed -= PerformerView_Disposed;

      if (view == _currentPerformerView)
        _currentPerformerView = null;
    }

    #endregion // Gesture Handling

    #region IDisposable Members

    private bool IsDisposed { get; set; }


    /// <summary>
    /// Cleans up all resources being used by the TemplatePlayerView.
    /// </summary>
    ~TemplatePlayerView()
    {
      Dispose(false);
    }


    /// <summary>
    /// Cleans up all resources being used by the TemplatePlayerView.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);

      GC.SuppressFinalize(this);
    }


    /// <summary>
    /// Cleans up all resources being used by the TemplatePlayerView.
    /// </summary>
    /// <param name="disposing">true to dispose managed resources, otherwise false.</param>
    protected virtual void Dispose(bool disposing)
    {
      // Repeated calls do nothing; when not disposing, only the flag is set, since the other
      // objects may already be finalized.
      if (IsDisposed)
        return;

      if (disposing)
      {
        DisposeBackgroundRenderer();
        SetBackgroundMedia(null);

        _templatePlayer.Disposed -= TemplatePlayer_Disposed;
        _templatePlayer.RegionPlayerAdded -= TemplatePlayer_RegionPlayerAdded;
        _templatePlayer.RegionPlayerRemoved -= TemplatePlayer_RegionPlayerRemoved;
        _templatePlayer.TransitioningOut -= TemplatePlayer_TransitioningOut;

        RuntimeProperties.PropertyChanged -= RuntimeProperties_PropertyChanged;

        ClearCurrentUserInputControl();

        // A copy is iterated because disposing a region can raise events that change the list.
        foreach (RegionPlayerViewController controller in _regionControllers.ToArray())
          DisposeRegionController(controller);

        _regionControllers.Clear();
      }

      IsDisposed = true;

      // Disposed is raised only on explicit disposal, never from the finalizer.
      if (disposing)
        OnDisposed(EventArgs.Empty);
    }


    private void DisposeRegionController(RegionPlayerViewController regionController)
    {
      if (regionController == null)
        return;

      RegionPlayerView regionView = regionController.RegionView;

      regionView.ContentPlayerViewChanged -= RegionView_ContentPlayerViewChanged;
      regionView.ContentPlayerViewTransferred -= RegionView_ContentPlayerViewTransferred;
      regionView.Dispose();

      regionController.Dispose();
    }

    #region Disposed Event

    /// <summary>
    /// Occurs when this TemplatePlayerView has been disposed.
    /// </summary>
    public event EventHandler Disposed;


    /// <summary>
    /// Raises the <see cref="Disposed"/> event.
    /// </summary>
    /// <param name="e">An <see cref="EventArgs"/> describing the event arguments.</param>
    private void OnDisposed(EventArgs e)
    {
      EventHandler handler = Disposed;
      if (handler != null) handler(this, e);
    }

    #endregion // Disposed Event

    #endregion // IDisposable Members

    #region Player Implementation


    ZalvaTro.Contracts.Players.ITemplatePlayer ITemplatePlayerView.Player
    {
      get { return Player; }
    }


    /// <summary>
    /// Gets the TemplatePlayer that this TemplatePlayerView displays, as an IAnyPlayer.
    /// </summary>
    public IAnyPlayer AnyPlayer
    {
      get { return Player; }
    }


    /// <summary>
    /// Gets the TemplatePlayer that this TemplatePlayerView displays.
    /// </summary>
    public TemplatePlayer Player
    {
      get { return _templatePlayer; }
    }

    #endregion // Player Implementation
  }
}
