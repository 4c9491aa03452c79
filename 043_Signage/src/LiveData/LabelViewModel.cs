/*
 * Abstract view model for one live-data label: it turns a field's evaluated value into display
 * text or a downloaded media object, loads optional plain and highlighted background images, and
 * works out the label's position and size inside a band from its designed geometry and row-anchor
 * constraints. Initialize runs once per instance and calls UpdateFieldDataValue, which creates or
 * re-creates the text format and assigns FieldDataValue. That setter either converts the value to
 * Text or, for the media format, starts a cached-document download whose result reaches
 * MediaRetrievedInvoked. Results that arrive later go through _syncHelper before they touch state.
 * CanRetrieveMedia gates downloads and leaves dirty flags set so skipped work is retried when it
 * is turned back on. Subclasses supply the text format view model, image post-processing and
 * background handling.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro;
using ZalvaTro.Base;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using static Logging;
using Signage.Image;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Signage.LiveData
{
    public abstract class LabelViewModel : ICachedDocumentListener, INotifyPropertyChanged, IDisposable
    {
        #region Fields
        /// <summary>
        /// Later download callbacks (media and both backgrounds) are passed to this helper's Post
        /// rather than run directly on the calling thread of the download service.
        /// </summary>
        protected readonly SynchronizationHelper _syncHelper = new SynchronizationHelper();

        public const string SizeBehaviorPropertyName = "SizeBehavior";

        public const string LeftPropertyName = "Left";

        public const string TopPropertyName = "Top";

        public const string DesignedLeftPropertyName = "DesignedLeft";

        public const string DesignedTopPropertyName = "DesignedTop";

        public const string DesignedWidthPropertyName = "DesignedWidth";

        public const string DesignedHeightPropertyName = "DesignedHeight";

        public const string WidthPropertyName = "Width";

        public const string HeightPropertyName = "Height";

        public const string ConstraintsPropertyName = "Constraints";

        /// <summary>
        /// Position and size overrides start as NaN, which the public getters treat as "not set"
        /// and answer with the designed values instead.
        /// </summary>
        private double _left = double.NaN;

        private double _top = double.NaN;

        private double _width = double.NaN;

        private double _height = double.NaN;

        private IEnumerable<Constraint> _constraints = Enumerable.Empty<Constraint>();

        public const string ZIndexPropertyName = "ZIndex";

        private int _zIndex;

        public const string TextFormatPropertyName = "TextFormat";

        private TextFormatViewModel _textFormat;

        public const string TextPropertyName = "Text";

        private string _text;

        public const string MediaPropertyName = "Media";

        private object _media;

        public const string MaxPlayCountPropertyName = "MaxPlayCount";

        private int _maxPlayCount;

        /// <summary>
        /// Gates every media and background download; while false, requests are skipped and the
        /// matching dirty flags stay set.
        /// </summary>
        private bool _canRetrieveMedia = true;

        public const string PlaybackFrameRatePropertyName = "PlaybackFrameRate";

        public const string IsHighlightedPropertyName = "IsHighlighted";

        private bool _isHighlighted;

        /// <summary>
        /// Makes Initialize a one-shot; later refreshes must call UpdateFieldDataValue directly.
        /// </summary>
        private bool _isInitialized;

        private string _fieldDataValue;

        private readonly List<TextConverter> _converters = new List<TextConverter>();

        private ImageSequenceFrameRate _playbackFrameRate = ImageSequenceFrameRate.Fps30;

        private CachedDocument _cachedDoc;
        /// <summary>
        /// These dirty flags mark work still to be done. Each is cleared only when its request is
        /// actually issued or found unnecessary, so a request skipped because CanRetrieveMedia was
        /// false is retried later.
        /// </summary>
        private bool _isUnhighlightedBackgroundDirty = true;
        private bool _isHighlightedBackgroundDirty = true;
        private bool _isMediaDirty = true;
        /// <summary>
        /// Once Text is assigned from outside, new field data values no longer overwrite it until
        /// ClearText resets this flag.
        /// </summary>
        private bool _isTextExplicitlySet;
        /// <summary>
        /// Null means the field is not paged; otherwise the index is passed by reference to the
        /// evaluator so it can move to another page.
        /// </summary>
        private int? _currentPageIndex;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Passes a null text format, so TextFormat stays null until the first UpdateFieldDataValue
        /// creates one.
        /// </summary>
        public LabelViewModel(FieldData fieldData, IPlayerContext context) : this(fieldData, context, null) { }

        public LabelViewModel(FieldData fieldData, IPlayerContext context, TextFormatViewModel textFormat)
        {
            FieldData = fieldData ?? throw new ArgumentNullException(nameof(fieldData));
            Context = context ?? throw new ArgumentNullException(nameof(context));

            // Only free-form items carry converters, designed geometry and constraints; any other
            // field data leaves all four designed values NaN, so Left, Top, Width and Height read
            // as NaN until bounds are computed.
            if (FieldData is FreeFormItemData fieldData2)
            {
                var conv = fieldData2.Converters;
                if (conv != null)
                {
                    _converters.AddRange(conv);
                }
                DesignedWidth = fieldData2.Width;
                DesignedHeight = fieldData2.Height;
                _constraints = ParseConstraints(fieldData2.Constraints);
                DesignedLeft = fieldData2.X;
                DesignedTop = fieldData2.Y;
            }
            else
            {
                DesignedWidth = double.NaN;
                DesignedHeight = double.NaN;
                DesignedLeft = double.NaN;
                DesignedTop = double.NaN;
            }
            // Goes through the ZIndex setter, which stores the value negated.
            ZIndex = FieldData.ZIndex;
            // When textFormat is null this is a no-op, because the setter ignores null while no
            // format is held.
            TextFormat = textFormat;
        }
        #endregion Constructors

        #region Public Properties
        public bool IsDisposed { get; private set; }

        public FieldData FieldData { get; }

        public IPlayerContext Context { get; }

        public bool CanRetrieveMedia
        {
            get => _canRetrieveMedia;
            set
            {
                // Nothing happens when the value is unchanged; only a false-to-true change
                // triggers retries.
                if (_canRetrieveMedia != value)
                {
                    _canRetrieveMedia = value;

                    if (_canRetrieveMedia)
                    {
                        // Now that we can retrieve media, let's go ahead and retrieve it.
                        if (Format == LiveDataLabelFormat.Media)
                        {
                            // Both calls act only on items still marked dirty, so media or
                            // backgrounds already requested are not fetched again.
                            UpdateMediaFromFieldDataValue();
                        }
                        UpdateBackgroundImages();
                    }
                }
            }
        }
        #endregion Public Properties

        #region Public Methods
        public void Initialize(LiveDataContainer container)
        {
            // A second call is ignored even if it passes a different container.
            if (_isInitialized)
                return;
            _isInitialized = true;
            UpdateFieldDataValue(container);
            UpdateBackgroundImages();
        }

        /// <summary>
        /// Updates this view model with the new field data value in the given <see cref="ZalvaTro.Download.LiveData.LiveDataContainer"/>.
        /// </summary>
        /// <param name="container">Container from which to update the field data value.</param>
        /// <param name="variableSetEventArgs">Arguments passed to the event that triggered this update. Used to determine if variables
        /// need to be updated and unaffected information</param>
        public void UpdateFieldDataValue(LiveDataContainer container, VariableSetEventArgs variableSetEventArgs = null)
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));

            // The text format must exist before FieldDataValue is assigned, since converting the
            // value and choosing the format both follow from the label's settings.
            CreateTextFormatIfNeeded(variableSetEventArgs);
            string dataValue;
            if (_currentPageIndex != null)
            {
                // index1 keeps the index from before the call so a change made by the evaluator
                // can be spotted; for example, if it goes in as 2 and comes back as 0, the new
                // index is stored and HasShownAllPages becomes true.
                var index0 = _currentPageIndex.Value;
                var index1 = index0;
                dataValue = Settings.DownloadService.LiveDataEvaluator.FieldDataValue(FieldData, container, ref index0);
                if (index0 != index1)
                {
                    _currentPageIndex = index0;
                    HasShownAllPages = true;
                }
            }
            else
            {
                dataValue = Settings.DownloadService.LiveDataEvaluator.FieldDataValue(FieldData, container);
            }
            // Assigning through the property is what turns the value into text or media, even when
            // the value is unchanged.
            FieldDataValue = dataValue;
        }
        #endregion Public Methods

        #region Protected Methods
        /// <summary>
        /// Perform post-processing on a just-retrieved image.
        /// </summary>
        /// <param name="cachedImage">The cached image that was retrieved.</param>
        protected abstract object HandleImageRetrieved(CachedDocument cachedImage);

        /// <summary>
        /// Called whenever TextFormat is replaced.
        /// </summary>
        protected virtual void InvalidateBackground()
        {
            // do nothing (only sub classes that have backgrounds do something here)
        }

        /// <summary>
        /// Called when the background of the unhighlighted version of this label is retrieved.
        /// </summary>
        protected virtual void HandleUnhighlightedBackgroundRetrieved(CachedDocument cachedImage)
        {
            // do nothing
        }

        /// <summary>
        /// Called when the background of the highlighted version of this label is retrieved.
        /// </summary>
        protected virtual void HandleHighlightedBackgroundRetrieved(CachedDocument cachedImage)
        {
            // do nothing
        }

        /// <summary>
        /// Subscribed only to the currently held text format; the TextFormat setter unhooks the
        /// previous one.
        /// </summary>
        private void TextFormat_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Make sure the view is notified if the size behavior changes, since the size behavior's set by
            // the text format.
            if (e.PropertyName == SizeBehaviorPropertyName)
            {
                // Width and Height are raised as well, so bindings re-read the size when the
                // sizing mode changes.
                RaisePropertyChanged(SizeBehaviorPropertyName);
                RaisePropertyChanged(WidthPropertyName);
                RaisePropertyChanged(HeightPropertyName);
            }

            // Forwarded for every property name, including SizeBehavior.
            HandleTextFormatPropertyChanged(e.PropertyName);
        }

        protected virtual void HandleTextFormatPropertyChanged(string propertyName)
        {
            //Derived classes should ovveride this method.
        }
        #endregion Protected Methods

        #region CachedDocumentListener Members

        public void CachedDocumentChanging(CachedDocument doc, object currentContent, object proposedContent, ref CachedDocumentChangingResult result)
        {
            // this method is intentionally empty
        }

        /// <summary>
        /// Reached when a document passed to Retrieve in RetrieveMediaAsync finishes later; content
        /// is handed to MediaRetrievedInvoked via _syncHelper, otherwise only an error is logged
        /// and Media is left as it was.
        /// </summary>
        public void CachedDocumentChanged(CachedDocument doc, object content)
        {
            if (doc.HasContent)
            {
                _syncHelper.Post(MediaRetrievedInvoked, doc);
            }
            else
            {
                Logger.Error("Error retrieving Live Data label image. Cached document has no content.");
            }
        }

        /// <summary>
        /// Failures are logged only; Media and the dirty flags are not changed, so nothing retries
        /// on its own.
        /// </summary>
        public void CachedDocumentError(CachedDocument doc, Exception error)
        {
            Logger.Error("Error retrieving Live Data label image.", error);
        }
        #endregion CachedDocumentListener Members

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion INotifyPropertyChanged Members

        #region IDisposable Members


        /// <summary>
        /// Releases resources held by this instance.
        /// </summary>
        public void Dispose()
        {
            // Releases the held media document; the finalizer path skips that step and only marks
            // the instance disposed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Protected
        #region Properties
        /// <summary>
        /// One of the constants in <see cref="SizeBehavior"/>.
        /// </summary>
        public TextSizeBehavior SizeBehavior => _textFormat?.SizeBehavior ?? TextSizeBehavior.ShrinkToFit;
        /// <summary>
        /// Setting this replaces the list contents (null gives an empty list) but raises no change
        /// notification and does not re-convert the current FieldDataValue.
        /// </summary>
        public IEnumerable<TextConverter> Converters
        {
            // Returns a read-only wrapper over the live list, so callers see later changes but
            // cannot add to it.
            get => _converters.AsReadOnly();
            set
            {
                _converters.Clear();
                if (value != null)
                {
                    _converters.AddRange(value);
                }
            }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Create a new instance with the given text format.
        /// </summary>
        /// <param name="tf">Text format, or null to create a vanilla text format.</param>
        protected abstract TextFormatViewModel CreateTextFormatViewModel(TextFormat tf);
        /// <summary>
        /// Raise <see cref="PropertyChanged"/> with the given property name.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // The single point through which all property notifications pass, so subclasses can
            // override it to observe or extend them.
            PropertyChanged?.Invoke(this, e);
        }
        #endregion Methods

        #region Private Properties
        public TextFormatViewModel TextFormat
        {
            get => _textFormat;
            // Assigning null while no format is held, or a value that Equals the current one, does
            // nothing. Otherwise the handler moves from the old object to the new one,
            // notifications are raised, and the background is invalidated.
            private set
            {
                if (_textFormat == null)
                {
                    if (value == null)
                    {
                        return;
                    }
                }
                else
                {
                    if (_textFormat.Equals(value))
                    {
                        return;
                    }
                    _textFormat.PropertyChanged -= TextFormat_PropertyChanged;
                }
                _textFormat = value;
                if (_textFormat != null)
                {
                    _textFormat.PropertyChanged += TextFormat_PropertyChanged;
                }
                RaisePropertyChanged(TextFormatPropertyName);
                RaisePropertyChanged(SizeBehaviorPropertyName);
                InvalidateBackground();
            }
        }

        /// <summary>
        /// Derived from the converter list on each read: a simple image converter makes the label
        /// media, a simple HTML converter makes it HTML, and anything else, including an empty
        /// list, is text.
        /// </summary>
        public LiveDataLabelFormat Format
        {
            get
            {
                if (TextConverter.IsSimpleImageConverter(Converters))
                    return LiveDataLabelFormat.Media;
                if (TextConverter.IsSimpleHtmlConverter(Converters))
                    return LiveDataLabelFormat.Html;
                return LiveDataLabelFormat.Text;
            }
        }

        public ImageTextConverter MediaConverter
        {
            get
            {
                if (!TextConverter.IsSimpleImageConverter(_converters))
                    return null;
                // The cast assumes that when IsSimpleImageConverter accepts the list, its first
                // entry is an ImageTextConverter; the HTML case below makes the same assumption.
                return (ImageTextConverter)_converters.First();
            }
        }

        public HtmlTextConverter HtmlConverter
        {
            get
            {
                if (!TextConverter.IsSimpleHtmlConverter(_converters))
                    return null;
                return (HtmlTextConverter)_converters.First();
            }
        }
        #endregion Private Properties

        #region Private Methods
        /// <summary>
        /// Expressions that ConstraintParser rejects are dropped without a message, so the result
        /// may hold fewer entries than the input.
        /// </summary>
        private IEnumerable<Constraint> ParseConstraints(IEnumerable<string> constraintExprs)
        {
            var result = new List<Constraint>();
            foreach (var expr in constraintExprs)
            {
                if (ConstraintParser.TryParse(expr, out var constraint))
                {
                    result.Add(constraint);
                }
            }
            return result;
        }

        /// <summary>
        /// Loads or reloads background images.
        /// </summary>
        private void UpdateBackgroundImages()
        {
            // When the URL cannot be downloaded, the handler gets null so a subclass can clear its
            // background. When only CanRetrieveMedia blocks it, the flag stays dirty for the next
            // call.
            if (_isUnhighlightedBackgroundDirty)
            {
                if (DynamicUrlUtil.CanDownload(FieldData.BackgroundUrl, Context))
                {
                    if (CanRetrieveMedia)
                    {
                        _isUnhighlightedBackgroundDirty = false;
                        // The flag is cleared before the request so overlapping calls do not issue
                        // it twice; RetrieveOnceAsync reports back through
                        // UnhighlightedBackgroundRetrieved.
                        Settings.DownloadService
                                .RequestCachedDocument(FieldData.BackgroundUrl, Context, StrategyInfo.AnyWithSize(CachedImageDesiredSize))
                                .RetrieveOnceAsync(UnhighlightedBackgroundRetrieved);
                    }
                }
                else
                {
                    _isUnhighlightedBackgroundDirty = false;
                    HandleUnhighlightedBackgroundRetrieved(null);
                }
            }

            // Same sequence as above for the highlighted background, tracked by its own flag.
            if (_isHighlightedBackgroundDirty)
            {
                if (DynamicUrlUtil.CanDownload(FieldData.HighlightedBackgroundUrl, Context))
                {
                    if (CanRetrieveMedia)
                    {
                        _isHighlightedBackgroundDirty = false;
                        Settings.DownloadService
                                .RequestCachedDocument(FieldData.HighlightedBackgroundUrl, Context, StrategyInfo.AnyWithSize(CachedImageDesiredSize))
                                .RetrieveOnceAsync(HighlightedBackgroundRetrieved);
                    }
                }
                else
                {
                    _isHighlightedBackgroundDirty = false;
                    HandleHighlightedBackgroundRetrieved(null);
                }
            }
        }

        /// <summary>
        /// Asks the cache for an image sized to the label when both dimensions are finite and
        /// positive. For example, Width 120.7 and Height 40 request 120 by 40, since the cast
        /// truncates; a NaN or zero side gives null, so no size is requested.
        /// </summary>
        private SizeI? CachedImageDesiredSize
        {
            get
            {
                var width = Width;
                var height = Height;
                if (IsValueSpecified(width) && IsValueSpecified(height) && width > 0 && height > 0)
                {
                    return new SizeI((int)width, (int)height);
                }
                else
                {
                    return null;
                }
            }
        }

        private void UnhighlightedBackgroundRetrieved(CachedDocument cachedImage, Exception error)
        {
            // Content is handed to the subclass via _syncHelper; a missing result is logged with
            // the reported error, and the dirty flag is not restored.
            if (cachedImage.HasContent)
            {
                _syncHelper.Post(HandleUnhighlightedBackgroundRetrieved, cachedImage);
            }
            else
            {
                Logger.Error($"LabelViewModel: Error retrieving unhighlighted background media at \"{cachedImage.DynamicUrl}\".", error);
            }
        }

        private void HighlightedBackgroundRetrieved(CachedDocument cachedImage, Exception error)
        {
            if (cachedImage.HasContent)
            {
                _syncHelper.Post(HandleHighlightedBackgroundRetrieved, cachedImage);
            }
            else
            {
                Logger.Error($"LabelViewModel: Error retrieving highlighted background media at \"{cachedImage.DynamicUrl}\".", error);
            }
        }

        /// <summary>
        /// The format is built the first time, and again only when a variable change concerns this
        /// field. In that case ResolveVariablesVisitor first runs over FieldData so the new format
        /// is built from resolved values.
        /// </summary>
        private void CreateTextFormatIfNeeded(VariableSetEventArgs variableSetEventArgs)
        {
            var createTextFormat = false;
            if (TextFormat == null)
            {
                // This is the first time we're getting our text format
                createTextFormat = true;
            }
            else if (NeedTextFormatDueToVariables(variableSetEventArgs))
            {
                // This field data's text format has a variable in it (possibly other things too, but at least has a variable in it), and the
                // variable name that's changed is something relevant to this field. So re-create the text format.
                createTextFormat = true;
                new ResolveVariablesVisitor(Context).DynamicVisit(FieldData);
            }
            if (createTextFormat)
            {
                TextFormat = CreateTextFormatViewModel(FieldData.TextFormat);
            }
        }

        /// <summary>
        /// False when the format names no variable and the field has no label. With no event or an
        /// empty variable name, any variable or label counts as relevant. Otherwise the name must
        /// equal the format's variable, ignoring case, or start with the label plus a dot: label
        /// "Price" matches "price.total" but not "Prices".
        /// </summary>
        private bool NeedTextFormatDueToVariables(VariableSetEventArgs variableSetEventArgs)
        {
            var textFormatVariable = FieldData.TextFormat.VariableName;
            var fieldDataLabel = FieldData.Label;
            var result = !string.IsNullOrEmpty(textFormatVariable) || !string.IsNullOrEmpty(fieldDataLabel);
            if (result && variableSetEventArgs != null && !string.IsNullOrEmpty(variableSetEventArgs.Name))
            {
                result = variableSetEventArgs.Name.Equals(textFormatVariable, StringComparison.InvariantCultureIgnoreCase)
                            || (!string.IsNullOrWhiteSpace(fieldDataLabel) && variableSetEventArgs.Name.StartsWith(fieldDataLabel + ".", StringComparison.InvariantCultureIgnoreCase));
            }
            return result;
        }

        public string FieldDataValue
        {
            get => _fieldDataValue;
            set
            {
                // Media is marked dirty only on a real change. UpdateMediaFromFieldDataValue still
                // runs every time so a request earlier blocked by CanRetrieveMedia can go out now.
                var changed = _fieldDataValue != value;
                _fieldDataValue = value;
                if (Format == LiveDataLabelFormat.Media)
                {
                    if (changed)
                    {
                        _isMediaDirty = true;
                    }
                    UpdateMediaFromFieldDataValue();
                }
                else if (!_isTextExplicitlySet)
                {
                    // Text and HTML labels take the converted value unless Text was set
                    // explicitly.
                    CoerceText(TextConverterUtil.ConvertedText(_fieldDataValue, _converters, Context));
                }
            }
        }

        private void UpdateMediaFromFieldDataValue()
        {
            // A blank or whitespace-only value clears Media right away. A URL waits, still dirty,
            // while CanRetrieveMedia is false.
            if (_isMediaDirty)
            {
                var url = _fieldDataValue?.Trim();
                if (string.IsNullOrEmpty(url))
                {
                    _isMediaDirty = false;
                    Media = null;
                }
                else if (CanRetrieveMedia)
                {
                    _isMediaDirty = false;
                    RetrieveMediaAsync(new DynamicUrl(url));
                }
            }
        }

        /// <summary>
        /// A cached converter switches the URL to cache deployment and supplies the refresh
        /// interval. Without a converter the document never goes stale. Exceptions from the request
        /// are logged and leave Media unchanged.
        /// </summary>
        private void RetrieveMediaAsync(DynamicUrl url)
        {
            var converter = MediaConverter;
            try
            {
                TimeSpan updateInterval;
                if (converter != null)
                {
                    if (converter.IsCached)
                    {
                        url.DeploymentBehavior = DeploymentBehavior.Cache;
                    }
                    updateInterval = converter.UpdateInterval;
                }
                else
                {
                    updateInterval = CachedDocument.NeverStale;
                }
                // Passes this view model to Retrieve; if the result is already available the call
                // reports it as synchronous and it is applied at once, otherwise it arrives later
                // through CachedDocumentChanged.
                var cachedMedia = Settings.DownloadService
                                        .RequestCachedDocument(url, Context, StrategyInfo.AnyWithSize(CachedImageDesiredSize), updateInterval)
                                        .Retrieve(this, out var wasRetrievalSynchronous);
                // Held before the result is applied so that the previous document is released, and
                // the content-strategy branch, which calls back into this method, replaces it in
                // turn.
                SetCachedDoc(cachedMedia);
                if (wasRetrievalSynchronous)
                {
                    MediaRetrievedInvoked(cachedMedia);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error retrieving Live Data label media.", e);
            }
        }

        /// <summary>
        /// Keeps at most one document. The old one stops sending notifications to this instance and
        /// is released; passing the same document again does nothing, so it is never released
        /// twice.
        /// </summary>
        private void SetCachedDoc(CachedDocument cachedDoc)
        {
            if (_cachedDoc == cachedDoc)
                return;

            var oldCachedDoc = _cachedDoc;
            _cachedDoc = cachedDoc;

            if (oldCachedDoc != null)
            {
                oldCachedDoc.RemoveListener(this);
                oldCachedDoc.Release();
            }
        }

        public string Text
        {
            get => _text;
            set
            {
                // Marks the text as explicit before storing it, so later field data values stop
                // replacing it.
                _isTextExplicitlySet = true;
                CoerceText(value);
            }
        }

        private void CoerceText(string value)
        {
            // Don't let the TextBlock cause text wrapping, since we want to control text wrapping ourselves.
            value = value?.Replace('\r', ' ');
            if (_text != value)
            {
                _text = value;
                RaisePropertyChanged(TextPropertyName);
            }
        }

        /// <summary>
        /// Empties the text and lets the next FieldDataValue assignment supply converted text
        /// again.
        /// </summary>
        public void ClearText()
        {
            _isTextExplicitlySet = false;
            CoerceText(null);
        }

        public bool TryGetMediaPath(out string result)
        {
            // True only when Media is a string, which the file-strategy branch of
            // MediaRetrievedInvoked produces as a local path.
            if (Media is string path)
            {
                result = path;
                return true;
            }
            else
            {
                result = null;
                return false;
            }
        }

        private void MediaRetrievedInvoked(CachedDocument cachedMedia)
        {
            // File documents expose a local path. Content documents take loop count and frame rate
            // hints from their URL, then start a second retrieval of the content they refer to.
            // Everything else goes to the subclass's HandleImageRetrieved.
            if (cachedMedia.Strategy is FileStrategy)
            {
                Media = cachedMedia.LocalPath;
            }
            else if (cachedMedia.Strategy is ContentStrategy contentStrategy)
            {
                if (cachedMedia.HasContent)
                {
                    var content = contentStrategy.RefedContent;
                    var decoder = new Signage.Image.ImageSequenceDecoder(Context);
                    var loopCount = decoder.LoopCountFromUrl(cachedMedia.DynamicUrl);
                    if (loopCount != null)
                    {
                        // Existing MaxPlayCount and PlaybackFrameRate values are kept when the URL
                        // gives no hint.
                        MaxPlayCount = loopCount.Value;
                    }
                    var frameRate = decoder.FrameRateFromUrl(cachedMedia.DynamicUrl);
                    if (frameRate != null)
                    {
                        PlaybackFrameRate = frameRate.Value;
                    }
                    RetrieveMediaAsync(content.DynamicUrl);
                }
            }
            else
            {
                Media = HandleImageRetrieved(cachedMedia);
                // False for any strategy other than ImageStrategy.
                MediaMaybeAnimatedGif = cachedMedia.Strategy is ImageStrategy imageStrategy && imageStrategy.MaybeAnimatedGif;
            }
        }

        protected bool MediaMaybeAnimatedGif { get; private set; }

        public double Left
        {
            get
            {
                // An explicit value wins; otherwise the designed coordinate is used. The same
                // fallback applies to Top, Width and Height.
                return IsValueSpecified(_left) ? _left : DesignedLeft;
            }
            set
            {
                // Assigning NaN while NaN is stored still raises PropertyChanged, because NaN
                // never compares equal to itself.
                if (_left != value)
                {
                    _left = value;
                    RaisePropertyChanged(LeftPropertyName);
                }
            }
        }

        public double Top
        {
            get
            {
                return IsValueSpecified(_top) ? _top : DesignedTop;
            }
            set
            {
                if (_top != value)
                {
                    _top = value;
                    RaisePropertyChanged(TopPropertyName);
                }
            }
        }

        /// <summary> Our preferred left coordinate, per our field data. This is relative, not absolute, so it can change based on our band's
        /// actual size. </summary>
        public double DesignedLeft { get; }

        /// <summary> Our preferred top coordinate, per our field data. This is relative, not absolute, so it can change based on our band's
        /// actual size. </summary>
        public double DesignedTop { get; }

        public double DesignedWidth { get; set; } = double.NaN;

        public double DesignedHeight { get; set; } = double.NaN;

        public int ZIndex
        {
            get => _zIndex;
            private set
            {
                // Stores the negated value, so a field data ZIndex of 3 is exposed as -3 and a
                // higher source value ends up lower.
                value = -value;
                if (_zIndex != value)
                {
                    _zIndex = value;
                    RaisePropertyChanged(ZIndexPropertyName);
                }
            }
        }

        public double Width
        {
            get => IsValueSpecified(_width) ? _width : DesignedWidth;
            private set
            {
                // A negative size becomes 0, for example -5 becomes 0; NaN passes through and
                // restores the designed fallback.
                value = ScrubWidthHeight(value);
                if (_width != value)
                {
                    _width = value;
                    RaisePropertyChanged(WidthPropertyName);
                }
            }
        }

        public double Height
        {
            get => IsValueSpecified(_height) ? _height : DesignedHeight;
            private set
            {
                value = ScrubWidthHeight(value);
                if (_height != value)
                {
                    _height = value;
                    RaisePropertyChanged(HeightPropertyName);
                }
            }
        }

        private static double ScrubWidthHeight(double value)
        {
            if (!double.IsNaN(value) && value < 0.0)
            {
                value = 0;
            }
            return value;
        }

        public IEnumerable<Constraint> Constraints
        {
            get => _constraints;
            set
            {
                // Null is replaced with an empty sequence, and PropertyChanged is raised even when
                // the same sequence is set again.
                if (value == null)
                {
                    value = Enumerable.Empty<Constraint>();
                }
                _constraints = value;
                RaisePropertyChanged(ConstraintsPropertyName);
            }
        }

        /// <summary>
        /// A row anchor is a constraint whose source is the row and whose target and source
        /// properties match, for example a label's Right tied to the row's Right; only the property
        /// is returned.
        /// </summary>
        public IEnumerable<ConstraintProperty> RowAnchors => Constraints.Where(c => c.IsSourceRow && c.TargetProperty == c.SourceProperty)
                                                                        .Select(c => c.TargetProperty);

        /// <summary>
        /// Both results start as NaN, so an unanchored label or a failed computation falls back to
        /// its designed Left and Width. Example: band designed width 400, DesignedLeft 50 and
        /// DesignedWidth 100 give a right margin of 250. With a band Width of 600, anchoring both
        /// sides gives width 600-250-50=300; anchoring only the right gives left 600-250-100=250.
        /// </summary>
        public void ComputeHorizontalBounds(BandViewModel band)
        {
            var left = double.NaN;
            var widthResult = double.NaN;

            var rowAnchors = RowAnchors;
            if (rowAnchors.Contains(ConstraintProperty.Right) && TryComputeRight(band, out var rightResult))
            {
                if (rowAnchors.Contains(ConstraintProperty.Left))
                {
                    widthResult = Math.Max(band.Width - rightResult - DesignedLeft, 0);
                }
                else
                {
                    left = band.Width - rightResult - DesignedWidth;
                }
            }

            Left = left;
            Width = widthResult;
        }

        /// <summary>
        /// The right margin is measured in designed units: the band's designed width minus the
        /// label's designed left and width, clamped at 0. Any unspecified input is logged and makes
        /// the result NaN.
        /// </summary>
        private bool TryComputeRight(BandViewModel band, out double result)
        {
            if (!IsValueSpecified(DesignedLeft))
            {
                Logger.Error("LabelViewModel: can't compute Right because DesignedLeft wasn't specified.");
                result = double.NaN;
                return false;
            }
            if (!IsValueSpecified(DesignedWidth))
            {
                Logger.Error("LabelViewModel: can't compute Right because DesignedWidth wasn't specified.");
                result = double.NaN;
                return false;
            }
            if (!IsValueSpecified(band.DesignedWidth))
            {
                Logger.Error("LabelViewModel: can't compute Right because band's DesignedWidth wasn't specified.");
                result = double.NaN;
                return false;
            }
            result = Math.Max(0, band.DesignedWidth - DesignedLeft - DesignedWidth);
            return true;
        }

        /// <summary>
        /// AutoHeight labels measure their height only in text format and keep their designed top.
        /// Other labels follow the bottom anchor. Example: band designed height 200, DesignedTop 20
        /// and DesignedHeight 50 give a bottom margin of 130. Anchoring both top and bottom with a
        /// band Height of 300 gives height 300-130-20=150. Anchoring only the bottom with an
        /// adjustment of 40 gives top 200+40-130-50=60.
        /// </summary>
        public void ComputeVerticalBounds(BandViewModel band, ILiveDataMeasurer measurer, double bandHeightAdjustment = 0)
        {
            var top = double.NaN;
            var heightResult = double.NaN;

            if (SizeBehavior == TextSizeBehavior.AutoHeight)
            {
                if (Format == LiveDataLabelFormat.Text)
                {
                    heightResult = measurer.TextHeight(this);
                }
            }
            else
            {
                var rowAnchors = RowAnchors;
                if (rowAnchors.Contains(ConstraintProperty.Bottom) && TryComputeBottom(band, out var bottomResult))
                {
                    if (rowAnchors.Contains(ConstraintProperty.Top))
                    {
                        heightResult = Math.Max(band.Height - bottomResult - DesignedTop, 0);
                    }
                    else
                    {
                        top = band.DesignedHeight + bandHeightAdjustment - bottomResult - DesignedHeight;
                    }
                }
            }

            Top = top;
            Height = heightResult;
        }

        /// <summary>
        /// Mirrors TryComputeRight for the vertical axis, with the same clamping at 0 and the same
        /// logging when an input is unspecified.
        /// </summary>
        private bool TryComputeBottom(BandViewModel band, out double result)
        {
            if (!IsValueSpecified(DesignedTop))
            {
                Logger.Error("LabelViewModel: can't compute Bottom because DesignedTop wasn't specified.");
                result = double.NaN;
                return false;
            }
            if (!IsValueSpecified(DesignedHeight))
            {
                Logger.Error("LabelViewModel: can't compute Bottom because DesignedHeight wasn't specified.");
                result = double.NaN;
                return false;
            }
            if (!IsValueSpecified(band.DesignedHeight))
            {
                Logger.Error("LabelViewModel: can't compute Bottom because band's DesignedHeight wasn't specified.");
                result = double.NaN;
                return false;
            }
            result = Math.Max(0, band.DesignedHeight - DesignedTop - DesignedHeight);
            return true;
        }

        public object Media
        {
            get => _media;
            set
            {
                // Compared by reference, so a new object equal to the old one still raises a
                // notification.
                if (_media != value)
                {
                    _media = value;
                    RaisePropertyChanged(MediaPropertyName);
                }
            }
        }

        public int MaxPlayCount
        {
            get => _maxPlayCount;
            set
            {
                if (_maxPlayCount != value)
                {
                    _maxPlayCount = value;
                    RaisePropertyChanged(MaxPlayCountPropertyName);
                }
            }
        }

        public ImageSequenceFrameRate PlaybackFrameRate
        {
            get => _playbackFrameRate;
            set
            {
                if (_playbackFrameRate != value)
                {
                    _playbackFrameRate = value;
                    RaisePropertyChanged(PlaybackFrameRatePropertyName);
                }
            }
        }

        public bool IsHighlighted
        {
            get => _isHighlighted;
            set
            {
                if (_isHighlighted != value)
                {
                    _isHighlighted = value;
                    RaisePropertyChanged(IsHighlightedPropertyName);
                }
            }
        }

        public int? CurrentPageIndex
        {
            get => _currentPageIndex;
            // Negative values and null both store null, which turns paging off: -1 gives null, and
            // 2 stays 2.
            set => _currentPageIndex = value >= 0 ? value : (int?)null;
        }

        /// <summary>
        /// Set by UpdateFieldDataValue when the evaluator moves the page index; this class never
        /// resets it.
        /// </summary>
        public bool HasShownAllPages { get; set; }

        public bool HasHighlightedBackground => !DynamicUrl.IsNullOrEmpty(FieldData.HighlightedBackgroundUrl);

        public bool HasHighlightedFilter => !string.IsNullOrEmpty(FieldData.HighlightedFilter);

        /// <summary>
        /// Copies the source's effective values, including its designed fallbacks, so they become
        /// explicit overrides here; negative sizes are clamped by the private setters.
        /// </summary>
        public void AssignDimensions(LabelViewModel source)
        {
            Left = source.Left;
            Top = source.Top;
            Width = source.Width;
            Height = source.Height;
        }

        /// <summary>
        /// Infinities count as unspecified too, so an infinite override falls back to the designed
        /// value.
        /// </summary>
        private static bool IsValueSpecified(double value) => !double.IsNaN(value) && !double.IsInfinity(value);

        /// <summary>
        /// Runs only if Dispose was never called, and does not release the cached document.
        /// </summary>
        ~LabelViewModel()
        {
            Dispose(false);
        }

        /// <summary>
        /// IsDisposed is set on both paths; only an explicit Dispose releases the held media
        /// document.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                SetCachedDoc(null);
            }
            IsDisposed = true;
        }
        #endregion Private Methods
    }
    #endregion Private Methods

    /// <summary>
    /// Pairs a label view model with the band that holds it; it does not derive from EventArgs.
    /// </summary>
    public class LabelViewModelEventArgs
    {
        public readonly LabelViewModel LabelViewModel;
        public readonly BandViewModel BandViewModel;

        public LabelViewModelEventArgs(LabelViewModel labelViewModel, BandViewModel bandViewModel)
        {
            LabelViewModel = labelViewModel;
            BandViewModel = bandViewModel;
        }
    }
    /// <summary>
    /// Pairs a field label name with a set of band indexes; the sequence is stored as given,
    /// without copying.
    /// </summary>
    public class LiveDataFieldEventArgs
    {
        public readonly string Label;
        public readonly IEnumerable<int> BandIndexes;

        public LiveDataFieldEventArgs(string label, IEnumerable<int> bandIndexes)
        {
            Label = label;
            BandIndexes = bandIndexes;
        }
    }
}
