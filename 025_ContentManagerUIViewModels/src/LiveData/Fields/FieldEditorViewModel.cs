/*
 * Abstract editor state for one free-form layout field: position and size, font and text format,
 * colours, background and highlight images, interactive behaviours and pagination. The factory
 * builds a subclass and assigns ItemData, which copies a FreeFormItemData into these properties
 * through the virtual AssignFromItemData; subclasses rebuild data from the properties with
 * AssignToItemData. Mediator must be set before Init. Init then registers for copy messages on the
 * Settings.MessengerId channel and loads the background image, and Cleanup drops those
 * registrations. Bottom, Right, Center, Middle, Location, Size and Bounds are all computed from
 * Left, Top, Width and Height. Moving, resizing or changing selection ends text editing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using ContentManager.DataModel;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.ViewModels.LiveData.Messages;
using ContentManager.UI.ViewModels.PropertyPanel;
using ZalvaTro.Base;
using ZalvaTro.UtilWpf.ViewModels;
using ZalvaTro.UtilWpf.ViewModels.Fonts;
using ContentAlignment = ZalvaTro.Base.ContentAlignment;
using TextFormatUtil = ContentManager.DataModel.TextFormatUtil;

namespace ContentManager.UI.ViewModels.LiveData.Fields
{
    public abstract class FieldEditorViewModel : LayoutViewModelBase, IFieldsRetriever, IHoverFieldViewModel
    {
        /// <summary>
        /// Commands receives this editor. The four flags set here are added on top of
        /// FieldEditorPermissions' own defaults, and subclass constructors run afterwards and may
        /// change further flags.
        /// </summary>
        protected FieldEditorViewModel(LayoutSettings settings) : base(settings)
        {
            Commands = new FieldEditorCommands(this);
            Permissions = new FieldEditorPermissions
            {
                CanSetBackgroundImage = true,
                CanSetHighlightedImage = true,
                CanSetInteractivity = true,
                CanSetPagination = true,
            };
        }

        public bool CanChangeFieldType { get; set; } = true;
        public FieldEditorCommands Commands { get; }
        /// <summary>
        /// The base getter always returns null, so subclasses override it to build their own data
        /// type. The setter stays inherited even when only the getter is overridden, so assigning
        /// ItemData always routes through the virtual AssignFromItemData.
        /// </summary>
        public virtual FreeFormItemData ItemData { get { return null; } set { AssignFromItemData(value); } }

        /// <summary>
        /// Reads through Mediator, so Mediator must be assigned before this is queried.
        /// </summary>
        public bool IsDirty
        {
            get { return Mediator.IsDirty; }
        }

        public FieldMediator Mediator { get; set; }
        public FieldEditorPermissions Permissions { get; }

        public override string ToString()
        {
            return $"{GetType().Name}: {Text}";
        }

        public bool CanChangeExpression
        {
            get { return Permissions.CanChangeExpression; }
        }

        public virtual bool IsCustomImage
        {
            get { return false; }
        }

        public AnchorStyles Anchor
        {
            get { return _anchor; }
            set { Set(ref _anchor, value); }
        }

        [UndoIgnoreProperty]
        [MediatorIgnoreProperty]
        public ICachedImage BackgroundImage
        {
            get { return _backgroundImage; }
            // The field is resized to the image only when a non-null image replaces a null one and
            // _canImageChangeSize is true. For example, with no previous image, a 200×50 image
            // sets Width 200 and Height 50 in one undo transaction named "Set Field Dimensions".
            // Replacing one image with another never resizes.
            set
            {
                var previous = _backgroundImage;
                if (Set(ref _backgroundImage, value) && value != null && previous == null && _canImageChangeSize)
                {
                    ExecuteUndoTransaction(
                        () =>
                        {
                            Width = value.Size.Width;
                            Height = value.Size.Height;
                        },
                        "Set Field Dimensions", null);
                }
            }
        }

        public DynamicUrl BackgroundImageUrl
        {
            get { return _backgroundImageUrl; }
            set
            {
                // SetImage takes the URL field by ref and reports the loaded image through the
                // callback, which goes through the BackgroundImage setter and its resize rule.
                SetImage(ref _backgroundImageUrl,
                    value,
                    null,
                    i => BackgroundImage = i,
                    BackgroundImageName);
            }
        }

        [UndoIgnoreProperty]
        [MediatorIgnoreProperty]
        public bool CanEditText
        {
            // Both the shared permission and this editor's own flag must be true. IsEditingText
            // only checks the permission, not this combined value.
            get { return Permissions.CanEditText && _canEditText; }
            internal set { Set(ref _canEditText, value); }
        }

        public EffectData EffectData
        {
            get { return _effectData; }
            set { Set(ref _effectData, value); }
        }

        public string FontDecorations
        {
            get { return _fontDecorations; }
            set { Set(ref _fontDecorations, value.AsNullIfWhiteSpace()); }
        }

        public string FontFamilyName
        {
            get { return _fontFamilyName; }
            set { Set(ref _fontFamilyName, value.AsNullIfWhiteSpace()); }
        }

        public double FontSizeInPoints
        {
            get { return _fontSizeInPoints; }
            // Math.Round uses banker's rounding by default. So 9.4 becomes 9, 10.5 becomes 10 and
            // 11.5 becomes 12, and fractional point sizes are never stored.
            set { Set(ref _fontSizeInPoints, Math.Round(value)); }
        }

        public string FontStretch
        {
            get { return _fontStretch; }
            set { Set(ref _fontStretch, value.AsNullIfWhiteSpace()); }
        }

        public string FontStyle
        {
            get { return _fontStyle; }
            set { Set(ref _fontStyle, value.AsNullIfWhiteSpace()); }
        }

        public string FontWeight
        {
            get { return _fontWeight; }
            set { Set(ref _fontWeight, value.AsNullIfWhiteSpace()); }
        }

        public Color ForeColor
        {
            get { return _foreColor; }
            set { Set(ref _foreColor, ColorUtil.AsTransparent(value)); }
        }

        public EventListLabelFrame Frame
        {
            get { return _frame; }
            // Sanitize changes the passed frame's BackColor and BorderColor in place and stores
            // that same instance, so the caller's object is altered too.
            set { Set(ref _frame, Sanitize(value)); }
        }

        public double Height
        {
            get { return _height; }
            set
            {
                // A real change to any of the four geometry values stops text editing, but only
                // while Permissions.CanEditText is true, because IsEditingText ignores writes
                // otherwise.
                if (Set(ref _height, value))
                {
                    IsEditingText = false;
                }
            }
        }

        public string HighlightedFilter
        {
            get { return _highlightedFilter; }
            set { Set(ref _highlightedFilter, value.AsNullIfWhiteSpace()); }
        }

        public DynamicUrl HighlightedImageUrl
        {
            get { return _highlightedImageUrl; }
            set { Set(ref _highlightedImageUrl, value); }
        }

        public IEnumerable<InteractiveClickBehavior> InteractiveBehaviors
        {
            get { return _interactiveBehaviors; }
            set
            {
                // The check compares list contents with EqualsHelpers.ListEquals rather than
                // references, so assigning an equal sequence raises no notification. The given
                // sequence is stored as is, and both old and new values are passed to
                // OnPropertyChanged.
                if (!EqualsHelpers.ListEquals(_interactiveBehaviors, value))
                {
                    var previous = _interactiveBehaviors;
                    _interactiveBehaviors = value;
                    OnPropertyChanged(nameof(InteractiveBehaviors), previous, value);
                }
            }
        }

        [UndoIgnoreProperty]
        [MediatorIgnoreProperty]
        public bool IsEditingText
        {
            get { return _isEditingText; }
            set
            {
                // When Permissions.CanEditText is false, every write is dropped, including writes
                // of false. The flag then keeps whatever value it had.
                if (Permissions.CanEditText)
                {
                    Set(ref _isEditingText, value);
                }
            }
        }

        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set { Set(ref _isHighlighted, value); }
        }

        [UndoIgnoreProperty]
        [MediatorIgnoreProperty]
        public bool IsHovered
        {
            get { return _isHovered; }
            set { Set(ref _isHovered, value); }
        }

        [UndoIgnoreProperty]
        [MediatorIgnoreProperty]
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (Set(ref _isSelected, value))
                {
                    IsEditingText = false;
                }
            }
        }

        [MediatorIgnoreProperty]
        public bool IsVisible
        {
            get { return _isVisible; }
            set { Set(ref _isVisible, value); }
        }

        public string Label
        {
            get { return _label; }
            set { Set(ref _label, value.AsNullIfWhiteSpace()); }
        }

        public double? Leading
        {
            get { return _leading; }
            set { Set(ref _leading, value); }
        }

        public double Left
        {
            get { return _left; }
            set
            {
                if (Set(ref _left, value))
                {
                    IsEditingText = false;
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set { Set(ref _name, value.AsNullIfWhiteSpace()); }
        }

        public FreeFormItemPagination Pagination
        {
            get { return _pagination; }
            set { Set(ref _pagination, value); }
        }

        public TextSizeBehavior SizeBehavior
        {
            get { return _sizeBehavior; }
            set { Set(ref _sizeBehavior, value); }
        }

        public string Text
        {
            get { return _text; }
            set { Set(ref _text, value.AsNullIfWhiteSpace()); }
        }

        public ContentAlignment TextAlign
        {
            get { return _textAlign; }
            set { Set(ref _textAlign, value); }
        }

        public IEnumerable<TextConverter> TextConverters
        {
            get { return _textConverters; }
            set
            {
                if (!EqualsHelpers.ListEquals(_textConverters, value))
                {
                    var previous = _textConverters;
                    _textConverters = value;
                    OnPropertyChanged(nameof(TextConverters), previous, value);
                }
            }
        }

        public string TextFormatVariableName
        {
            get { return _textFormatVariableName; }
            set { Set(ref _textFormatVariableName, value.AsNullIfWhiteSpace()); }
        }

        public double Top
        {
            get { return _top; }
            set
            {
                if (Set(ref _top, value))
                {
                    IsEditingText = false;
                }
            }
        }

        public double Width
        {
            get { return _width; }
            set
            {
                if (Set(ref _width, value))
                {
                    IsEditingText = false;
                }
            }
        }

        public double Bottom
        {
            // Moves the field rather than resizing it. With Height 40, setting Bottom to 100 gives
            // Top 60.
            get { return Top + Height; }
            set { Top = value - Height; }
        }

        private Rectangle Bounds
        {
            // Goes through Location and Size, so the result uses whole numbers and a minimum size
            // of 1. Setting Bounds writes Left, Top, Width and Height, and each write can end text
            // editing.
            get { return new Rectangle(Location, Size); }
            set
            {
                Location = value.Location;
                Size = value.Size;
            }
        }

        public double Center
        {
            // This is the horizontal centre. With Left 10 and Width 30 it reads 25, and setting it
            // to 50 moves Left to 35.
            get { return Left + (Width / 2); }
            set { Left = value - (Width / 2); }
        }

        public FontInfo FontInfo
        {
            get
            {
                // A new FontInfo is built on every read, so changing the returned object does not
                // change this editor.
                return new FontInfo
                {
                    FamilyName = FontFamilyName,
                    SizeInPoints = FontSizeInPoints,
                    WpfDecorations = FontDecorations,
                    WpfStretch = FontStretch,
                    WpfStyle = FontStyle,
                    WpfWeight = FontWeight
                };
            }
            set
            {
                // A null value is ignored. Otherwise each part goes through its own setter, so the
                // whitespace handling and size rounding above still apply.
                if (value != null)
                {
                    FontDecorations = value.WpfDecorations;
                    FontFamilyName = value.FamilyName;
                    FontSizeInPoints = value.SizeInPoints;
                    FontStretch = value.WpfStretch;
                    FontStyle = value.WpfStyle;
                    FontWeight = value.WpfWeight;
                }
            }
        }

        public IEnumerable<TriggeredBehavior> InteractiveTriggers
        {
            get
            {
                // Each read wraps every behaviour with TriggeredBehavior.CreateInteractive into a
                // new list. It returns null when InteractiveBehaviors is null.
                return InteractiveBehaviors?
                    .Select(TriggeredBehavior.CreateInteractive)
                    .ToList();
            }
            set
            {
                // Only triggers whose Event is an InteractiveTriggerEvent are kept, and the rest
                // are dropped. The stored value is a deferred LINQ query over the given sequence.
                // The value must not be null, because Where throws ArgumentNullException.
                InteractiveBehaviors = value
                    .Where(t => t.Event is InteractiveTriggerEvent)
                    .Select(trigger => trigger.Behavior);
            }
        }

        public Point Location
        {
            // The int casts truncate toward zero, so a Left of 12.7 gives X 12 and a Left of -0.5
            // gives X 0.
            get { return new Point((int)Left, (int)Top); }
            set
            {
                Left = value.X;
                Top = value.Y;
            }
        }

        public double Middle
        {
            // This is the vertical centre. With Top 20 and Height 40 it reads 40, and setting it
            // to 100 moves Top to 80.
            get { return Top + (Height / 2); }
            set { Top = value - (Height / 2); }
        }

        public double Right
        {
            get { return Left + Width; }
            set { Left = value - Width; }
        }

        public Size Size
        {
            get
            {
                // Each dimension is clamped to at least 1 and then truncated. Width 0 gives 1 and
                // Width 3.9 gives 3, so the returned size is never empty.
                return new Size((int)Width.Clamp(1, double.MaxValue),
                    (int)Height.Clamp(1, double.MaxValue));
            }
            set
            {
                Width = value.Width;
                Height = value.Height;
            }
        }

        public TextFormat TextFormat
        {
            get
            {
                // The font style is always passed as Regular, while the actual style, weight,
                // stretch and decorations travel in the Wpf string properties. Effect and Frame
                // are passed as Clone() results rather than the stored objects.
                return new TextFormat(FontUtil.CleanFamilyName(FontFamilyName),
                    (float)FontSizeInPoints,
                    ZalvaTro.Base.FontStyle.Regular,
                    ForeColor,
                    TextAlign)
                {
                    Effect = EffectData?.Clone() as EffectData,
                    Frame = Frame?.Clone() as EventListLabelFrame,
                    HasLeading = Leading.HasValue,
                    Leading = Leading.GetValueOrDefault(),
                    SizeBehavior = SizeBehavior,
                    VariableName = TextFormatVariableName,
                    WpfDecorations = FontDecorations,
                    WpfStretch = FontStretch,
                    WpfStyle = FontStyle,
                    WpfWeight = FontWeight
                };
            }
            set
            {
                // A null format is ignored. Style information is turned back into WPF text through
                // TextFormatUtil, and Leading becomes null when the format has no leading.
                if (value != null)
                {
                    EffectData = value.Effect?.Clone() as EffectData;
                    FontDecorations = TextFormatUtil.TextDecorationsTextFromTextFormat(value);
                    FontFamilyName = value.FamilyName;
                    FontSizeInPoints = value.SizeInPoints;
                    FontStretch = TextFormatUtil.FontStretchTextFromTextFormat(value);
                    FontStyle = TextFormatUtil.FontStyleTextFromTextFormat(value);
                    FontWeight = TextFormatUtil.FontWeightTextFromTextFormat(value);
                    ForeColor = value.ForeColor;
                    Frame = value.Frame?.Clone() as EventListLabelFrame;
                    Leading = value.HasLeading ? value.Leading : (double?)null;
                    SizeBehavior = value.SizeBehavior;
                    TextAlign = value.Alignment;
                    TextFormatVariableName = value.VariableName;
                }
            }
        }

        public override void Init()
        {
            // The messenger registration and image loading below need Mediator set first, so the
            // factory's caller must assign it between creation and Init.
            if (Mediator == null)
            {
                throw new InvalidOperationException("Mediator not set.");
            }

            // The handler is tied to the Settings.MessengerId token, so only copy messages sent on
            // that channel reach this editor.
            base.Messenger.Register<FieldEditorViewModel, CopyFieldMessage, Guid>(this,
                Settings.MessengerId,
                (r, m) => r.HandleCopyFieldMessage(m));
            // The callback sets the image before it enables resizing. The first load therefore
            // never changes the field's stored size, and later images loaded into an empty field
            // can.
            SetImage(_backgroundImageUrl,
                null,
                i =>
                {
                    BackgroundImage = i;
                    _canImageChangeSize = true;
                },
                BackgroundImageName);
            base.Init();
        }

        public override void Cleanup()
        {
            // UnregisterAll removes this editor's registrations for every token, which undoes the
            // registration made in Init.
            Messenger.UnregisterAll(this);
            base.Cleanup();
        }

        /// <summary>
        /// The value must be non-null. TextFormat is applied last, and Bounds goes through Location
        /// and Size, so fractional stored coordinates are not kept. Text is not read here;
        /// subclasses fill it from their own data.
        /// </summary>
        protected virtual void AssignFromItemData(FreeFormItemData value)
        {
            Anchor = FieldEditorConstraints.Read(value);
            BackgroundImageUrl = Sanitize(value.BackgroundUrl);
            Bounds = value.Bounds;
            HighlightedFilter = value.HighlightedFilter;
            HighlightedImageUrl = Sanitize(value.HighlightedBackgroundUrl);
            InteractiveBehaviors = value.ClickBehaviors;
            Label = value.Label;
            Name = value.DisplayName;
            Pagination = value.Pagination;
            TextConverters = value.Converters;
            TextFormat = value.Format;
        }

        /// <summary>
        /// This mirrors AssignFromItemData, but Text is not written here, so subclasses must store
        /// any text they own.
        /// </summary>
        protected virtual void AssignToItemData(FreeFormItemData value)
        {
            FieldEditorConstraints.Write(Anchor, value);
            value.BackgroundUrl = BackgroundImageUrl;
            value.Bounds = Bounds;
            value.ClickBehaviors = InteractiveBehaviors;
            value.Converters = TextConverters;
            value.DisplayName = Name;
            value.Format = TextFormat;
            value.HighlightedBackgroundUrl = HighlightedImageUrl;
            value.HighlightedFilter = HighlightedFilter;
            value.Label = Label;
            value.Pagination = Pagination;
        }

        private void HandleCopyFieldMessage(CopyFieldMessage message)
        {
            // Only format copies enable pasting a format. Other copies leave the flag as it was.
            if (message.IsFormat)
            {
                Permissions.CanPasteFormat = true;
            }
        }

        public DataRequestedMessage RequestFields()
        {
            // CommunityToolkit's Send delivers the message to its recipients before it returns, so
            // the returned object carries whatever they filled in on this channel.
            var answer = new DataRequestedMessage();
            Messenger.Send(answer, Settings.MessengerId);
            return answer;
        }

        public void ChangeType(FieldItemType fieldType)
        {
            // CanChangeFieldType is not checked here; the message goes out on this editor's
            // channel whatever that flag says.
            Messenger.Send(new ChangeFieldTypeMessage(this, fieldType), Settings.MessengerId);
        }

        private const string BackgroundImageName = "field background";
        private static EventListLabelFrame Sanitize(EventListLabelFrame frame)
        {
            if (frame != null)
            {
                frame.BackColor = ColorUtil.AsTransparent(frame.BackColor);
                frame.BorderColor = ColorUtil.AsTransparent(frame.BorderColor);
            }
            return frame;
        }

        private AnchorStyles _anchor;
        /// <summary>
        /// This stays false until Init's image callback runs, which keeps images loaded before Init
        /// from resizing the field.
        /// </summary>
        private bool _canImageChangeSize;
        private ICachedImage _backgroundImage;
        private DynamicUrl _backgroundImageUrl;
        private bool _canEditText = true;
        private EffectData _effectData;
        private string _fontDecorations;
        /// <summary>
        /// New editors start with this font family and a 9-point size until a TextFormat or
        /// FontInfo is assigned.
        /// </summary>
        private string _fontFamilyName = "Arial";
        private double _fontSizeInPoints = 9d;
        private string _fontStretch;
        private string _fontStyle;
        private string _fontWeight;
        private Color _foreColor;
        private EventListLabelFrame _frame;
        private double _height;
        private string _highlightedFilter;
        private DynamicUrl _highlightedImageUrl;
        private IEnumerable<InteractiveClickBehavior> _interactiveBehaviors;
        private bool _isEditingText;
        private bool _isHighlighted;
        private bool _isHovered;
        private bool _isSelected;
        private bool _isVisible = true;
        private string _label;
        private double? _leading;
        private double _left;
        private string _name;
        private FreeFormItemPagination _pagination;
        private TextSizeBehavior _sizeBehavior;
        private string _text;
        private ContentAlignment _textAlign;
        private IEnumerable<TextConverter> _textConverters;
        private string _textFormatVariableName;
        private double _top;
        private double _width;
    }
}
