/*
 * Implements an editable text field that sits on a layout surface as a WinForms label. Clicking it
 * opens a swappable in-place editor, and dragging its right or bottom edge resizes it. A context
 * menu, opened by right-click or by a small arrow drawn at the top-right, edits font, color,
 * frame, alignment, leading, images, pagination and interactivity. Text formatting is kept in
 * private fields that CreateTextFormat and SetTextFormat convert to and from a TextFormat.
 * Background, highlighted and overlay images download asynchronously once the window handle
 * exists, and the results are marshaled back to the UI thread. Copy, paste, delete, z-order and
 * row-interactivity actions are raised as events for the host to carry out.
 */
using InputBox = ContentManager.UI.Forms.InputBox;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.Controls;
using ContentManager.UI.DynamicUrls;
using ContentManager.UI.Forms.Controls;
using ContentManager.UI.Forms.LiveData;
using ContentManager.UI.Forms.Triggers;
using ContentManager.UI.Properties;
using ContentManager.UI.Settings;
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.Utilities;
using ContentManager.UI.ViewModels.DynamicUrls;
using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.ViewModels.PropertyPanel;
using ContentManager.UI.Wpf;
using ContentManager.Util;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.UtilWpf.Dialogs;
using ZalvaTro.UtilWpf.ViewModels.Fonts;
using Signage;
// FieldControl works with 056's own tracker and field editor (ContentManager.UI.Controls), not 016's copies.
using IFieldEditor = ContentManager.UI.Controls.IFieldEditor;
using IResizeTogglable = ContentManager.UI.Controls.IResizeTogglable;
using ITrackable = ContentManager.UI.Controls.ITrackable;
using TextBoxFieldEditor = ContentManager.UI.Controls.TextBoxFieldEditor;
using TextFormatUtil = ContentManager.DataModel.TextFormatUtil;

namespace ContentManager.UI.LiveData
{
    /// <summary>
    /// A Label subclass that adds editing, resizing and menu handling. ITrackable is implemented
    /// explicitly at the end of the class and forwards straight to the control's own geometry.
    /// INotifyPropertyChanged is raised from the property setters and from the Location, Size,
    /// Text, TextAlign and ForeColor change overrides.
    /// </summary>
    public class FieldControl : Label, IResizeTogglable, ITrackable, IPlayerContextual
                              , INotifyPropertyChanged

    {
        /// <summary>
        /// Decoded images owned by this control. Each is disposed and cleared by its URL setter
        /// before a new download starts, and is filled in when that download completes.
        /// </summary>
        private Image _bgImage;
        private Image _highlightedImage;
        private Image _overlayImage;

        /// <summary>
        /// Cached answer from the QueryRowInteractivity event. The IsRowInteractivityEnabled getter
        /// fills it in and then returns it without asking again.
        /// </summary>
        protected bool _isRowInteractivityEnabled;
        /// <summary>
        /// The active in-place editor. Its control is a hidden child of this label until BeginEdit
        /// shows it.
        /// </summary>
        protected IFieldEditor _editor;
        /// <summary>
        /// True from BeginEdit until CommitEdit or CancelEdit. While it is set, OnPaint draws
        /// nothing and OnTextChanged pushes Text into the editor.
        /// </summary>
        protected bool _isEditing;
        private EventListLabelFrame _frame;
        private FreeFormItemPagination _pagination;
        #region Change Notifications

        /// <summary>
        /// Names passed to RaisePropertyChanged, so subscribers can match on these constants
        /// instead of literal strings.
        /// </summary>
        public const String LabelPropertyName = "Label";
        private String _label;
        public const String SizeBehaviorPropertyName = "SizeBehavior";
        /// <summary>
        /// Paired with the size-behavior submenu: changing it re-checks the matching menu item.
        /// </summary>
        private TextSizeBehavior _sizeBehavior;
        public const String EffectPropertyName = "Effect";

        #endregion Change Notifications

        #region Drag and drop

        /// <summary>
        /// Client coordinates of the left-button press that started an edge drag. Point.Empty means
        /// no drag is in progress, and IsResizing relies on that.
        /// </summary>
        private Point _mouseDownLocation;
        /// <summary>
        /// Bounds captured at the press. OnMouseMove adds the mouse delta to this snapshot instead
        /// of to the current size, so rounding does not build up while dragging.
        /// </summary>
        private Rectangle _mouseDownBounds;

        #endregion

        private Image _rightArrowImage;

        /// <summary>
        /// Set when a mouse-down had to commit a running edit, so the following mouse-up does not
        /// reopen the editor straight away. OnMouseUp clears it.
        /// </summary>
        protected bool _mouseDownCommittedEdit;
        private DynamicUrl _backgroundImageUrl;
        private DynamicUrl _highlightedImageUrl;
        private DynamicUrl _overlayImageUrl;
        private string _highlightedFilter;
        public const string TextFormatVariableNamePropertyName = "TextFormatVariableName";
        private string _textFormatVariableName;
        public const string LeadingPropertyName = "Leading";
        /// <summary>
        /// Null means no explicit leading. CreateTextFormat turns that into HasLeading = false, and
        /// SetTextFormat turns HasLeading = false back into null.
        /// </summary>
        private double? _leading;
        /// <summary>
        /// The four WPF typeface strings come from the font dialog or an incoming TextFormat and
        /// are passed through to CreateTextFormat and FontInfo unchanged.
        /// </summary>
        private string _wpfStretch;
        private string _wpfStyle;
        private string _wpfWeight;
        private string _wpfDecorations;
        /// <summary>
        /// Style of the current GDI font. SetGdiFont keeps it in sync, and CreateTextFormat
        /// converts it into the TextFormat's base style.
        /// </summary>
        private System.Drawing.FontStyle _gdiFontStyle;
        /// <summary>
        /// One-shot request to size the client area to the next background image. The background
        /// menu handler sets it, and HandleBackgroundImageRetrieved clears it once used.
        /// </summary>
        private bool _resizeWhenBackgroundImageRetrieved;
        public const string LocationPropertyName = "Location";
        public const string SizePropertyName = "Size";
        /// <summary>
        /// The string raised on text changes is "TextProperty", not "Text", so subscribers have to
        /// compare against this constant.
        /// </summary>
        public const string TextPropertyName = "TextProperty";
        public const string AlignmentPropertyName = "Alignment";
        public const string ForeColorPropertyName = "ForeColor";

        /// <summary>
        /// Read-only access to the downloaded background image for subclasses that paint it
        /// themselves.
        /// </summary>
        protected Image BgImage
        {
            get { return this._bgImage; }
        }

        /// <summary>
        /// Context used to resolve dynamic URLs, custom fonts and the editor's text format. It is
        /// null when the parameterless constructor is used.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IPlayerContext PlayerContext { get; set; }

        /// <summary>
        /// Master switch for the text-format menu items. ContextMenuStrip1_Opening ANDs it with the
        /// individual flags for leading, format variable, alignment, font, fore color and frame.
        /// </summary>
        public bool CanShowTextFormatMenuItems { get; set; } = true;

        /// <summary>
        /// Checked by BeginEdit, so setting this false stops clicks from opening the editor.
        /// </summary>
        public bool CanEdit { get; set; } = true;

        private bool _canResizeHorizontal = true;
        private bool _canResizeVertical = true;

        /// <summary>
        /// Checked by OnMouseUp. When false, a plain left click does not start editing, but editing
        /// can still begin through BeginEdit.
        /// </summary>
        public bool EditOnClick { get; set; } = true;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanDelete { get; set; } = true;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanCopy { get; set; } = true;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanCopyFormat { get; set; } = true;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanConvertText { get; set; } = true;

        /// <summary>
        /// When true, the next read of IsRowInteractivityEnabled raises QueryRowInteractivity. The
        /// getter sets it to false after that first query.
        /// </summary>
        protected bool _checkRowInteractivityEnable = true;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanAlignText { get; set; } = true;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanEditFont { get; set; } = true;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanEditForeColor { get; set; } = true;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanEditFrame { get; set; } = true;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanSetLeading { get; set; } = true;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanSetTextFormatVariable { get; set; } = true;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanSetPagination { get; set; } = true;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanBringToFrontAndSendToBack { get; set; } = true;

        #region TextConverters
        /// <summary>
        /// Owned list. The TextConverters setter copies into it, so the caller's collection is not
        /// kept.
        /// </summary>
        protected readonly List<TextConverter> _textConverters = new List<TextConverter>();
        #endregion TextConverters

        /// <summary>
        /// InitializeComponent must run before InitializeAlignmentTags, because the tags are set on
        /// the menu items it creates. HandleCreated is hooked here because image URLs assigned
        /// before the handle exists are only stored, and FieldControl_HandleCreated starts those
        /// downloads. The image, interactivity and size-behavior menu entries are switched off by
        /// default for subclasses to turn on.
        /// </summary>
        public FieldControl(IPlayerContext context)
        {
            PlayerContext = context;
            InitializeComponent();
            InitializeAlignmentTags();

            HandleCreated += FieldControl_HandleCreated;
            BackgroundImageLayout = ImageLayout.None;

            CanDelete = true;
            CanConvertText = true;
            CanSetBackgroundImage = false;
            CanSetHighlightedImage = false;
            CanSetOverlayImage = false;
            CanSetInteractivity = false;
            CanSetRowInteractivity = false;
            CanSetSizeBehavior = false;
            CanSetPagination = true;
            // A plain Label cannot take focus. Making the control selectable lets it receive focus
            // and later OnLeave, which commits any open edit.
            this.SetStyle(ControlStyles.Selectable, true);
            this.SetStyle(ControlStyles.ContainerControl, true);
            DoubleBuffered = true;
            TabStop = true;

            // Assigned through the Editor setter, which calls InitializeEditor to hook the commit
            // and cancel events and add the editor as a hidden child.
            Editor = new TextBoxFieldEditor();
        }

        /// <summary>
        /// Used by the designer and by callers with no player context. PlayerContext stays null.
        /// </summary>
        public FieldControl() : this(null)
        {
        }

        /// <summary>
        /// Each row parent (Top, Middle, Bottom) is tagged with the center alignment of its row.
        /// This lets UpdateAlignmentMenuItems check a parent by comparing it with
        /// VerticalAlignmentFromHorizontal of the current alignment. The nine leaf items carry
        /// their exact alignment, which AlignmentToolStripMenuItem_Click reads.
        /// </summary>
        private void InitializeAlignmentTags()
        {
            alignTopToolStripMenuItem.Tag = ContentAlignment.TopCenter;
            alignTopLeftToolStripMenuItem.Tag = ContentAlignment.TopLeft;
            alignTopCenterToolStripMenuItem.Tag = ContentAlignment.TopCenter;
            alignTopRightToolStripMenuItem.Tag = ContentAlignment.TopRight;
            alignMiddleToolStripMenuItem.Tag = ContentAlignment.MiddleCenter;
            alignMiddleLeftToolStripMenuItem.Tag = ContentAlignment.MiddleLeft;
            alignMiddleCenterToolStripMenuItem.Tag = ContentAlignment.MiddleCenter;
            alignMiddleRightToolStripMenuItem.Tag = ContentAlignment.MiddleRight;
            alignBottomToolStripMenuItem.Tag = ContentAlignment.BottomCenter;
            alignBottomLeftToolStripMenuItem.Tag = ContentAlignment.BottomLeft;
            alignBottomCenterToolStripMenuItem.Tag = ContentAlignment.BottomCenter;
            alignBottomRightToolStripMenuItem.Tag = ContentAlignment.BottomRight;
        }

        /// <summary>
        /// Disables the four corner alignments, leaving top-center, the whole middle row and
        /// bottom-center selectable.
        /// </summary>
        public void RestrictAlignment()
        {
            alignTopLeftToolStripMenuItem.Enabled = false;
            alignTopRightToolStripMenuItem.Enabled = false;
            alignBottomLeftToolStripMenuItem.Enabled = false;
            alignBottomRightToolStripMenuItem.Enabled = false;
        }

        /// <summary>
        /// Read by IsHorizontalSizingCoordinate and OnMouseMove. When false, the right edge is
        /// neither hit-tested as a handle nor dragged.
        /// </summary>
        public bool CanResizeHorizontal
        {
            get { return this._canResizeHorizontal; }
            set { this._canResizeHorizontal = value; }
        }

        public bool CanResizeVertical
        {
            get { return this._canResizeVertical; }
            set { this._canResizeVertical = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanOverridePasteFormat { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanSetBackgroundImage { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanSetHighlightedImage { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanSetOverlayImage { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanSetInteractivity { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanSetRowInteractivity { get; set; }

        /// <summary>
        /// Lazy and cached. The CancelEventArgs starts with Cancel = true, so when no handler is
        /// attached, or none sets Cancel to false, row interactivity is reported disabled. If
        /// CanSetRowInteractivity is false, no query is made and the field keeps its previous value
        /// (false unless set earlier). The menu item's Enabled state is updated together with the
        /// cache.
        /// </summary>
        public bool IsRowInteractivityEnabled
        {
            get
            {
                if (_checkRowInteractivityEnable)
                {
                    if (CanSetRowInteractivity)
                    {
                        CancelEventArgs eventArgs = new CancelEventArgs(true);
                        OnQueryRowInteractivity(eventArgs);
                        rowInteractivityToolStripMenuItem.Enabled = !eventArgs.Cancel;
                        _isRowInteractivityEnabled = !eventArgs.Cancel;
                    }
                    _checkRowInteractivityEnable = false;
                }

                return _isRowInteractivityEnabled;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool MultipleControlsSelected { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsHighlightedField { get; set; }

        /// <summary>
        /// The getter reads the behaviors back from the submenu item tags, so the menu is the only
        /// store. The setter rebuilds the submenu from scratch, giving each behavior one item with
        /// a converter-supplied caption, then re-checks the current SizeBehavior. The value passed
        /// in must not be null, because it is enumerated directly.
        /// </summary>
        public IEnumerable<TextSizeBehavior> AvailableSizeBehaviors
        {
            get
            {
                return SizeBehaviorMenuItems.Select(menuItem => (TextSizeBehavior) menuItem.Tag);
            }
            set
            {
                this.sizeBehaviorToolStripMenuItem.DropDownItems.Clear();
                foreach (TextSizeBehavior availableSizeBehavior in value)
                {
                    // The item size matches the alignment leaf items, and the Name is made unique
                    // by appending the behavior's name.
                    ToolStripMenuItem item = new ToolStripMenuItem
                    {
                        Name = "sizeBehaviorMenuItem" + availableSizeBehavior.ToString(),
                        Size = new Size(109, 22),
                        Tag = availableSizeBehavior,
                        Text = ViewModels.LiveData.TextSizeBehaviorConverter.DisplayValue(availableSizeBehavior)
                    };
                    item.Click += this.SizeBehaviorMenuItem_Click;
                    this.sizeBehaviorToolStripMenuItem.DropDownItems.Add(item);
                }
                UpdateSizeBehaviorMenuItems();
            }
        }

        /// <summary>
        /// Checks the one item whose tag equals SizeBehavior and unchecks the rest. If no item
        /// matches, nothing is checked.
        /// </summary>
        private void UpdateSizeBehaviorMenuItems()
        {
            TextSizeBehavior selected = SizeBehavior;
            foreach (ToolStripMenuItem item in SizeBehaviorMenuItems)
            {
                TextSizeBehavior tag = (TextSizeBehavior) item.Tag;
                item.Checked = selected == tag;
            }
        }

        private IEnumerable<ToolStripMenuItem> SizeBehaviorMenuItems
        {
            get { return this.sizeBehaviorToolStripMenuItem.DropDownItems.Cast<ToolStripMenuItem>(); }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanSetSizeBehavior { get; set; }

        /// <summary>
        /// When true, every completed background download resizes the client area to the image, not
        /// just the first download after choosing an image from the menu.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool FieldSizeEqualsBackgroundImageSize { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IFieldEditor Editor
        {
            get { return this._editor; }
            // The swap is ignored while editing, for null, and for the editor already installed,
            // so an open edit is never torn out from under the user. The outgoing editor's control
            // is removed from Controls and disposed before the new one is wired up.
            set
            {
                if (!IsEditing && value != null && value != _editor)
                {
                    if (_editor != null)
                    {
                        Controls.Remove(_editor.Control);
                        _editor.Control.Dispose();
                    }
                    this._editor = value;
                    InitializeEditor();
                }
            }
        }

        /// <summary>
        /// Turns off the listed capability flags. ContextMenuStrip1_Opening reads them, so the
        /// change shows the next time the menu opens, and the font, color, frame, alignment and
        /// leading entries stay governed by their own flags.
        /// </summary>
        public void ShowOnlyTextFormatMenuItems()
        {
            CanConvertText = false;
            CanDelete = false;
            CanSetInteractivity = false;
            CanSetRowInteractivity = false;
            CanSetPagination = false;
            CanSetBackgroundImage = false;
            CanSetHighlightedImage = false;
            CanBringToFrontAndSendToBack = false;
            CanCopy = false;
            CanCopyFormat = false;
            CanSetTextFormatVariable = false;
        }

        /// <summary>
        /// Repaints the arrow area so OnPaint can draw the menu arrow when the pointer enters, and
        /// erase it when it leaves.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            InvalidateMenuButton();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            InvalidateMenuButton();
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Losing focus commits any open edit. EditCommit is raised even when no edit was open,
        /// because CommitEdit does nothing in that case but the event call is unconditional.
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            this.CommitEdit();
            OnEditCommit(EventArgs.Empty);
            base.OnLeave(e);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsEditing
        {
            get { return this._isEditing; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual IEnumerable<TextConverter> TextConverters
        {
            // The getter returns the live list. The setter clears it and copies the given
            // converters in.
            get { return _textConverters; }
            set
            {
                _textConverters.Clear();
                _textConverters.AddRange(value);
            }
        }

        /// <summary>
        /// Hooks the editor's events, hides it and adds it as a child control so it can cover the
        /// label when shown. Subclasses that override this should keep these steps.
        /// </summary>
        protected virtual void InitializeEditor()
        {
            Editor.EditCancel += Editor_EditCancel;
            Editor.EditCommit += Editor_EditCommit;
            Editor.Control.Hide();
            Controls.Add(Editor.Control);
        }

        /// <summary>
        /// The editor reports a commit. The field takes the editor's value via CommitEdit, then
        /// raises its own EditCommit for the host.
        /// </summary>
        protected virtual void Editor_EditCommit(object sender, System.EventArgs e)
        {
            this.CommitEdit();
            OnEditCommit(System.EventArgs.Empty);
        }

        /// <summary>
        /// The editor reports a cancel. The field hides the editor and keeps its previous Text,
        /// then raises EditCancel.
        /// </summary>
        protected virtual void Editor_EditCancel(object sender, System.EventArgs e)
        {
            this.CancelEdit();
            OnEditCancel(System.EventArgs.Empty);
        }

        /// <summary>
        /// Seeds the editor with the current text and a freshly built TextFormat so the edit looks
        /// like the rendered field. It then brings the editor above other children and focuses it
        /// so keystrokes go to it.
        /// </summary>
        protected virtual void ShowEditor()
        {
            if (Editor != null)
            {
                Editor.Value = this.Text;
                Editor.SetTextFormat(CreateTextFormat(), PlayerContext);
                Editor.Show();
                Editor.Control.BringToFront();
                Editor.Control.Focus();
            }
        }

        protected virtual void HideEditor()
        {
            Editor?.Hide();
        }

        /// <summary>
        /// Sets the editing flag before showing the editor, so OnTextChanged starts mirroring Text
        /// at once. Invalidate makes OnPaint stop drawing the label's own text while the editor is
        /// up.
        /// </summary>
        public virtual void BeginEdit()
        {
            if (!IsEditing && Editor != null && CanEdit)
            {
                this._isEditing = true;
                ShowEditor();
                Invalidate();
                OnEditBegin(EventArgs.Empty);
            }
        }

        /// <summary>
        /// The flag is cleared before Text is assigned. If it were not, OnTextChanged would see an
        /// edit in progress and write the value straight back into the editor.
        /// </summary>
        public virtual void CommitEdit()
        {
            if (IsEditing)
            {
                this._isEditing = false;
                Text = Editor.Value;
                HideEditor();
            }
        }

        /// <summary>
        /// Leaves Text untouched and does not raise EditCancel. Editor_EditCancel raises it when
        /// the cancel came from the editor.
        /// </summary>
        public virtual void CancelEdit()
        {
            if (this.IsEditing)
            {
                this._isEditing = false;
                HideEditor();
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public EventListLabelFrame Frame
        {
            get { return this._frame; }
            set
            {
                // Stores the result of Clone on the given frame, and null stays null. The repaint
                // is needed because the frame is drawn in OnPaintBackground.
                _frame = (EventListLabelFrame)value?.Clone();
                Invalidate();
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FreeFormItemPagination Pagination
        {
            // Stored by reference as given. The pagination dialog handler replaces it when the
            // dialog returns OK.
            get { return this._pagination; }
            set { this._pagination = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public String Label
        {
            get { return this._label; }
            set
            {
                // Blank or whitespace-only labels become null and others are trimmed, so "  Price
                // " is stored as "Price". PropertyChanged fires only when the normalized value
                // differs.
                value = ((String.IsNullOrWhiteSpace(value)) ? null : value.Trim());
                if (this._label != value)
                {
                    this._label = value;
                    this.RaisePropertyChanged(LabelPropertyName);
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TextSizeBehavior SizeBehavior
        {
            get { return this._sizeBehavior; }
            set
            {
                // Re-checks the size-behavior submenu before notifying, so listeners that open the
                // menu see the new selection.
                if (this._sizeBehavior != value)
                {
                    this._sizeBehavior = value;
                    UpdateSizeBehaviorMenuItems();
                    this.RaisePropertyChanged(SizeBehaviorPropertyName);
                }
            }
        }

        /// <summary>
        /// Builds a TextFormat from the private font fields, the GDI style, ForeColor and
        /// TextAlign. TextAlign is cast to the base alignment type, which relies on matching enum
        /// values. The effect is cloned into the result. ShowEditor and the font dialog use this,
        /// and SetTextFormat is its inverse.
        /// </summary>
        public TextFormat CreateTextFormat()
        {
            global::ContentManager.DataModel.TextFormat tf = new TextFormat(FontUtil.CleanFamilyName(this._familyName), (float)this._fontSizeInPoints, ZalvaTro.UtilWpf.ViewModels.Fonts.TextFormatUtil.ConvertFromSystemStyleToBaseStyle(_gdiFontStyle), ForeColor, (ZalvaTro.Base.ContentAlignment)TextAlign)
            {
                Frame = Frame,
                HasLeading = Leading.HasValue,
                SizeBehavior = SizeBehavior,
                VariableName = TextFormatVariableName,
                WpfStretch = _wpfStretch,
                WpfStyle = _wpfStyle,
                WpfWeight = _wpfWeight,
                WpfDecorations = _wpfDecorations,
                Effect = (EffectData) EffectData?.Clone()
            };

            // Leading is copied only when set. Otherwise the TextFormat keeps its own default and
            // HasLeading stays false.
            if (Leading.HasValue)
            {
                tf.Leading = Leading.Value;
            }

            return tf;
        }

        /// <summary>
        /// A null format is ignored. The Frame and Leading setters do their own cloning and
        /// notification. SetGdiFont runs after the WPF fields are set, and the alignment menu is
        /// refreshed after TextAlign changes. Effect is raised explicitly because EffectData is a
        /// plain auto-property that notifies nobody.
        /// </summary>
        public void SetTextFormat(TextFormat value)
        {
            if (value != null)
            {
                _familyName = value.FamilyName;
                _fontSizeInPoints = value.SizeInPoints;
                _wpfStretch = value.WpfStretch;
                _wpfStyle = value.WpfStyle;
                _wpfWeight = value.WpfWeight;
                _wpfDecorations = value.WpfDecorations;
                this.ForeColor = value.ForeColor;
                Frame = value.Frame;
                Leading = value.HasLeading ? (double?)value.Leading : null;
                
                SizeBehavior = value.SizeBehavior;
                TextAlign = (System.Drawing.ContentAlignment)value.Alignment;
                TextFormatVariableName = value.VariableName;
                // The label draws with a GDI font derived from the WPF-oriented format, which also
                // resets _gdiFontStyle.
                SetGdiFont(Forms.UiUtil.FontFromTextFormat(value));
                UpdateAlignmentMenuItems();
                EffectData = (EffectData) value.Effect?.Clone();
                this.RaisePropertyChanged(EffectPropertyName);
            }
        }

        /// <summary>
        /// Snapshot of the font fields only. The setter ignores null and leaves color, alignment,
        /// frame and effect unchanged, but it does rebuild the GDI font.
        /// </summary>
        internal ViewModels.PropertyPanel.FontInfo FontInfo
        {
            get
            {
                return new ViewModels.PropertyPanel.FontInfo
                {
                    FamilyName = _familyName,
                    SizeInPoints = _fontSizeInPoints,
                    WpfDecorations = _wpfDecorations,
                    WpfStretch = _wpfStretch,
                    WpfStyle = _wpfStyle,
                    WpfWeight = _wpfWeight
                };
            }
            set
            {
                if (value != null)
                {
                    _familyName = value.FamilyName;
                    _fontSizeInPoints = value.SizeInPoints;
                    _wpfStretch = value.WpfStretch;
                    _wpfStyle = value.WpfStyle;
                    _wpfWeight = value.WpfWeight;
                    _wpfDecorations = value.WpfDecorations;
                    SetGdiFont(value.ToGdiFont());
                }
            }
        }

        #region Resize/Hit-test

        /// <summary>
        /// Edge under the mouse as of the last HitTest. CheckCursor and the drag logic in
        /// OnMouseMove read it.
        /// </summary>
        private ResizeBorder _currentBorder = ResizeBorder.None;

        /// <summary>
        /// Width in pixels of the grab band along the right and bottom edges.
        /// </summary>
        protected int _sizingHandleSize = 5;

        /// <summary>
        /// True within _sizingHandleSize pixels of the bottom, and also below it. For example, with
        /// Bottom = 40 and a handle of 5, y = 35 gives 40 - 35 = 5, which qualifies, while y = 34
        /// does not.
        /// </summary>
        protected virtual bool IsVerticalSizingCoordinate(int y)
        {
            return (this.ClientRectangle.Bottom - y <= _sizingHandleSize) && CanResizeVertical;
        }

        /// <summary>
        /// Same test against the right edge. With Right = 100, x from 95 upward counts as the
        /// resize handle.
        /// </summary>
        protected virtual bool IsHorizontalSizingCoordinate(int x)
        {
            return (this.ClientRectangle.Right - x <= _sizingHandleSize) && CanResizeHorizontal;
        }

        protected virtual Image MenuButtonImage
        {
            // Loaded once from resources and cached for MenuButtonBounds and OnPaint.
            get { return _rightArrowImage ?? (_rightArrowImage = Resources.RightArrow); }
        }

        /// <summary>
        /// Places the arrow just left of the resize band, one pixel from the top. For example, with
        /// a client width of 100, a 5-pixel handle and a 16-pixel-wide image, x = 100 - 5 - 16 =
        /// 79. In a control narrower than handle plus image, x is clamped to 0.
        /// </summary>
        protected virtual Rectangle MenuButtonBounds
        {
            get
            {
                var x = this.ClientRectangle.Right - _sizingHandleSize - MenuButtonImage.Width;
                if (x < 0)
                {
                    x = 0;
                }
                return new Rectangle(new Point(x, 1), MenuButtonImage.Size);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool IsResizing
        {
            // Derived from _mouseDownLocation, which OnMouseDown sets when a left press lands on
            // an edge and OnMouseUp resets to Point.Empty.
            get { return _mouseDownLocation != Point.Empty; }
        }

        /// <summary>
        /// The bottom edge is tested first, so in the bottom-right corner the vertical resize wins.
        /// </summary>
        protected virtual void HitTest(Point location)
        {
            if (IsVerticalSizingCoordinate(location.Y))
            {
                _currentBorder = ResizeBorder.Bottom;
            }
            else if (IsHorizontalSizingCoordinate(location.X))
            {
                _currentBorder = ResizeBorder.Right;
            }
            else
            {
                _currentBorder = ResizeBorder.None;
            }
        }

        /// <summary>
        /// Sets Cursor.Current from the last hit test. This cursor lasts only until Windows next
        /// asks for one, so it is reapplied on every mouse move, down and up.
        /// </summary>
        protected virtual void CheckCursor()
        {
            switch (_currentBorder)
            {
                case ResizeBorder.Bottom:
                    Cursor.Current = Cursors.SizeNS;
                    break;

                case ResizeBorder.Right:
                    Cursor.Current = Cursors.SizeWE;
                    break;

                default:
                    Cursor.Current = Cursors.Default;
                    break;
            }
        }

        /// <summary>
        /// During a left-button drag, the new size is the snapshot plus the mouse offset from the
        /// press point. Because only the right or bottom edge moves, client coordinates stay
        /// comparable. For example, pressing at x = 98 on a field 100 wide and moving to x = 130
        /// gives Width = 132. Outside a drag, the move updates the cursor and reaches base handlers
        /// only when the pointer is away from the edges.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && IsResizing)
            {
                if (_currentBorder == ResizeBorder.Right && CanResizeHorizontal)
                {
                    //Left is not Movable
                    var deltaX = e.X - _mouseDownLocation.X;
                    if (deltaX != 0)
                    {
                        Width = _mouseDownBounds.Width + deltaX;
                    }
                }
                else if (_currentBorder == ResizeBorder.Bottom && CanResizeVertical)
                {
                    var deltaY = e.Y - _mouseDownLocation.Y;
                    if (deltaY != 0)
                    {
                        Height = _mouseDownBounds.Height + deltaY;
                    }
                }
            }
            else
            {
                HitTest(e.Location);
                CheckCursor();
                if (_currentBorder == ResizeBorder.None)
                {
                    base.OnMouseMove(e);
                }
            }
        }

        /// <summary>
        /// Commits an open edit first, so menu commands act on the committed text and the editor is
        /// hidden behind the menu.
        /// </summary>
        protected virtual void ShowMenu(Point location)
        {
            if (IsEditing)
            {
                CommitEdit();
            }
            this.contextMenuStrip1.Show(this, location);
        }

        /// <summary>
        /// Any press while editing only commits the edit and flags it for OnMouseUp. Otherwise, a
        /// left press on the arrow opens the menu, a left press on an edge starts a resize, and a
        /// right press opens the menu at the pointer. Base handlers see the press only when it is
        /// off the edges and no menu was shown.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            bool callBase = true;

            if (IsEditing)
            {
                CommitEdit();
                _mouseDownCommittedEdit = true;
            }
            else if (e.Button == MouseButtons.Left)
            {
                if (MenuButtonBounds.Contains(e.Location))
                {
                    // Anchors the menu at the top-right corner, just inside the resize band.
                    ShowMenu(new Point(this.ClientRectangle.Right - _sizingHandleSize, this.ClientRectangle.Top));
                    callBase = false;
                }
                else if (IsVerticalSizingCoordinate(e.Y) || IsHorizontalSizingCoordinate(e.X))
                {
                    _mouseDownLocation = e.Location;
                    _mouseDownBounds = Bounds;
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                ShowMenu(e.Location);
                callBase = false;
            }

            HitTest(e.Location);
            CheckCursor();
            if (_currentBorder == ResizeBorder.None && callBase)
            {
                base.OnMouseDown(e);
            }
        }

        /// <summary>
        /// A release over the arrow is ignored because the press already opened the menu, and
        /// non-left buttons are ignored as well. The ignored releases leave _mouseDownCommittedEdit
        /// set.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (MenuButtonBounds.Contains(e.Location))
            {
                return;
            }
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            // Captured before clearing the drag state, so releasing after a resize does not also
            // start an edit.
            bool wasResizing = IsResizing;
            _mouseDownLocation = Point.Empty;

            HitTest(e.Location);
            CheckCursor();
            // A plain click starts editing. A click that just committed an edit does not,
            // otherwise the editor would close and immediately reopen.
            if (!wasResizing && !IsEditing && EditOnClick && !_mouseDownCommittedEdit)
            {
                this.BeginEdit();
            }
            // Reset after every left release, so the next click behaves normally.
            _mouseDownCommittedEdit = false;

            if (_currentBorder == ResizeBorder.None)
            {
                base.OnMouseUp(e);
            }
        }

        #endregion Resize/Hit-test

        /// <summary>
        /// Defaults used by CreateTextFormat until SetTextFormat, FontInfo or the font dialog
        /// supply values.
        /// </summary>
        private String _familyName = "Arial";
        private double _fontSizeInPoints = 9d;

        private void FontToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowWpfFontDialog();
        }

        /// <summary>
        /// Async void because it runs from a menu click. The view model is seeded from the current
        /// format, with the size converted from pixels to points and truncated to an int. Custom
        /// font families are loaded before the dialog appears. On OK, the chosen typeface and
        /// effect replace the font fields and the GDI font is rebuilt.
        /// </summary>
        private async void ShowWpfFontDialog()
        {
            WpfFontInfo info = new WpfFontInfo(
                CreateTextFormat(), PlayerContext);

            ViewModels.Fonts.FontChooserViewModel viewModel = new ViewModels.Fonts.FontChooserViewModel
            {
                SelectedFontFamily = new FontFamilyExtended(info.FontFamily),
                SelectedFontSize = (int) ZalvaTro.UtilWpf.Presentation.PixelsToPoints(info.FontSize),
                SelectedTextDecorations = info.TextDecorations
            };
            viewModel.SetSelectedFamilyTypeface(info.FontStretch, info.FontStyle, info.FontWeight);

            if (EffectData != null)
            {
                viewModel.EffectViewModel.SetSelectedEffectData(
                    EffectData.Name, EffectData.Attributes);
            }

            // The click handler returns at this await. The dialog opens after the custom families
            // finish loading, and no progress is reported and cancellation is not possible.
            await FontUtil.AddCustomFontFamilies(viewModel.CustomFontFamilies, PlayerContext, Signage.Settings.DownloadService, new Progress<int>(), System.Threading.CancellationToken.None);

            bool? result = new Wpf.Dialogs.FontDialog(viewModel).ShowFromWinForms(this);
            if (result == true)
            {
                _familyName = viewModel.SelectedFontFamilyString;
                _fontSizeInPoints = viewModel.SelectedFontSize;
                _wpfStretch = viewModel.SelectedFontStretchString;
                _wpfStyle = viewModel.SelectedFontStyleString;
                _wpfWeight = viewModel.SelectedFontWeightString;
                _wpfDecorations = viewModel.SelectedTextDecorationsString;


                // An empty effect name clears EffectData. Otherwise a new EffectData is built from
                // the dialog's name and attributes.
                viewModel.EffectViewModel.GetSelectedEffectData(out string effectName, out var effectAttributes);
                if (!string.IsNullOrEmpty(effectName))
                {
                    EffectData = new EffectData {Name = effectName, Attributes = effectAttributes};
                }
                else
                {
                    EffectData = null;
                }

                // Rebuilds the GDI font from the fields just updated, going through
                // CreateTextFormat so both font paths stay consistent.
                SetGdiFont(Forms.UiUtil.FontFromTextFormat(CreateTextFormat()));
            }
        }

        /// <summary>
        /// The font must not be null, because its Style is read immediately to keep _gdiFontStyle
        /// in step with the label's Font.
        /// </summary>
        private void SetGdiFont(Font font)
        {
            this.Font = font;
            _gdiFontStyle = font.Style;
        }

        /// <summary>
        /// InputBox returns null on cancel, which leaves the name unchanged. Other input goes
        /// through the setter, which trims it and turns blank into null.
        /// </summary>
        private void TextFormatVariableMenuItem_Click(object sender, EventArgs e)
        {
            var textBox = new TextBox {MaxLength = 50};
            var value = InputBox.Query("Text Format Variable Name",
                "Enter text format variable name:", TextFormatVariableName, true, textBox);
            if (value != null)
            {
                TextFormatVariableName = value;
            }
        }

        /// <summary>
        /// The box takes at most 4 characters, for example "12.5". Blank clears Leading back to the
        /// default. Text is parsed with double.TryParse under the current culture, and unparsable
        /// input shows an error while leaving Leading unchanged.
        /// </summary>
        private void LeadingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var textBox = new TextBox {MaxLength = 4};
            var value = InputBox.Query(
                LeadingPropertyName,
                "Enter leading (leave blank for default):",
                Leading == null ? string.Empty : Leading.ToString(),
                true, textBox);
            if (value != null)
            {
                if (String.IsNullOrWhiteSpace(value))
                {
                    Leading = null;
                    return;
                }
                if (double.TryParse(value, out var valueAsDouble))
                {
                    Leading = valueAsDouble;
                }
                else
                {
                    MessageBox.Show("Invalid leading value.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// The dialog edits a reference to the current pagination. Pagination is reassigned only on
        /// OK.
        /// </summary>
        private void PaginationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (PaginationPropertiesDialog dialog = new PaginationPropertiesDialog
                {
                    Pagination = Pagination
                })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    Pagination = dialog.Pagination;
                }
            }
        }

        /// <summary>
        /// A null result means the dialog was cancelled. Setting ForeColor raises PropertyChanged
        /// through OnForeColorChanged.
        /// </summary>
        private void ForeColorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Color? chosen = ContentManager.UI.Utilities.UiUtil.ShowColorDialog(this, ForeColor, new UserSettings(), "Text Color");
            if (chosen.HasValue)
            {
                this.ForeColor = chosen.Value;
            }
        }

        /// <summary>
        /// On OK, the result goes through the Frame setter, which clones it and repaints.
        /// </summary>
        private void FrameToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (FieldFrameDialog dialog = new FieldFrameDialog(new ContentManager.UI.Wpf.DialogFactory(), new UserSettings())
                {
                    Frame = Frame
                })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    Frame = dialog.Frame;
                }
            }
        }

        /// <summary>
        /// The dialog starts from the live converter list. On OK, the setter replaces the list's
        /// contents with the dialog's converters.
        /// </summary>
        protected virtual void ConversionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (TextConverterDialog dialog = new TextConverterDialog
            {
                Converters = TextConverters
            })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    TextConverters = dialog.Converters;
                }
            }
        }

        /// <summary>
        /// Copy, copy-format and paste-format do no clipboard work here. They only raise events so
        /// the host can act on this field.
        /// </summary>
        private void PasteFormatToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OnPasteFormatRequested(EventArgs.Empty);
        }

        private void CopyFormatToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OnCopyFormatRequested(EventArgs.Empty);
        }

        private void CopyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OnCopyFieldRequested(EventArgs.Empty);
        }


        /// <summary>
        /// The field is cleared before Dispose, so a paint arriving in between sees null rather
        /// than a disposed image.
        /// </summary>
        private void DisposeBgImage()
        {
            if (_bgImage != null)
            {
                Image img = _bgImage;
                _bgImage = null;
                img.Dispose();
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DynamicUrl BackgroundImageUrl
        {
            get { return _backgroundImageUrl; }
            // The old image is dropped and the control repainted before the new URL is stored. The
            // download starts only once a handle exists; otherwise FieldControl_HandleCreated
            // starts it. Assigning null clears the image.
            set
            {
                DisposeBgImage();
                Invalidate();
                _backgroundImageUrl = value;

                if (IsHandleCreated)
                {
                    RetrieveBackgroundImageAsync();
                }
            }
        }

        private void DisposeHighlightedImage()
        {
            if (_highlightedImage != null)
            {
                Image img = _highlightedImage;
                _highlightedImage = null;
                img.Dispose();
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DynamicUrl HighlightedImageUrl
        {
            get { return _highlightedImageUrl; }
            // Same sequence as BackgroundImageUrl: dispose, repaint, store, and download only once
            // a handle exists.
            set
            {
                DisposeHighlightedImage();
                Invalidate();
                _highlightedImageUrl = value;

                if (IsHandleCreated)
                {
                    RetrieveHighlightedImageAsync();
                }
            }
        }

        private void DisposeOverlayImage()
        {
            if (_overlayImage != null)
            {
                Image img = _overlayImage;
                _overlayImage = null;
                img.Dispose();
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DynamicUrl OverlayImageUrl
        {
            get { return _overlayImageUrl; }
            // Same sequence as BackgroundImageUrl for the overlay image, which OnPaint draws over
            // the text.
            set
            {
                DisposeOverlayImage();
                Invalidate();
                _overlayImageUrl = value;

                if (IsHandleCreated)
                {
                    RetrieveOverlayImageAsync();
                }
            }
        }

        public string HighlightedFilter
        {
            // Plain string with no normalization or change notification.
            // HighlightedFilterToolStripMenuItem_Click sets it.
            get { return _highlightedFilter; }
            set { _highlightedFilter = value; }
        }

        public string TextFormatVariableName
        {
            get { return _textFormatVariableName; }
            set
            {
                // Blank becomes null and other values are trimmed, so PropertyChanged fires only
                // on a real change.
                value = string.IsNullOrWhiteSpace(value) ? null : value.Trim();
                if (_textFormatVariableName != value)
                {
                    _textFormatVariableName = value;
                    RaisePropertyChanged(TextFormatVariableNamePropertyName);
                }
            }
        }

        public double? Leading
        {
            get { return _leading; }
            set
            {
                // Nullable comparison: null against null counts as equal, so clearing an
                // already-clear leading raises nothing.
                if (_leading != value)
                {
                    _leading = value;
                    RaisePropertyChanged(LeadingPropertyName);
                }
            }
        }

        /// <summary>
        /// Plain auto-property with no notification. SetTextFormat raises Effect explicitly after
        /// assigning it.
        /// </summary>
        public EffectData EffectData { get; set; }

        /// <summary>
        /// Does nothing for an empty URL. When the URL resolves to a file, it also requires that
        /// FindFile returns a path that exists. Otherwise it starts a downloader on the resolved
        /// URL, and the completion and error handlers both dispose it.
        /// </summary>
        private void RetrieveBackgroundImageAsync()
        {
            var canAttempt = !DynamicUrl.IsNullOrEmpty(BackgroundImageUrl);
            if (canAttempt && BackgroundImageUrl.IsFile(PlayerContext))
            {
                var url = BackgroundImageUrl.FindFile(PlayerContext);
                canAttempt = !string.IsNullOrEmpty(url) && File.Exists(url);
            }
            if (canAttempt)
            {
                var downloader = new DynamicUrlDownloader(BackgroundImageUrl.GetResolved(PlayerContext), PlayerContext,
                    Signage.Settings.DownloadService);
                downloader.FatalError += BackgroundImageDownloader_FatalError;
                downloader.Completed += BackgroundImageDownloader_Completed;
                downloader.ExecuteAsync();
            }
        }

        /// <summary>
        /// On a fatal error the downloader is disposed and no image is set, so the field keeps no
        /// background image.
        /// </summary>
        private void BackgroundImageDownloader_FatalError(object sender, FieldEventArgs<DynamicUrlDownloadException> e)
        {
            ((DynamicUrlDownloader)sender).Dispose();
        }

        /// <summary>
        /// May run off the UI thread. The stream is decoded here, and only the finished Image is
        /// marshaled to the UI thread with BeginInvoke.
        /// </summary>
        private void BackgroundImageDownloader_Completed(object sender, FieldEventArgs<DynamicUrlDownloadResult> e)
        {
            // Skips decoding when the control is already going away.
            if (Disposing || IsDisposed)
            {
                return;
            }
            DynamicUrlDownloader downloader = (DynamicUrlDownloader)sender;
            var image = e.Value.Stream.ImageFromStream();
            if (InvokeRequired)
            {
                BeginInvoke(new Action<DynamicUrlDownloader, Image>(HandleBackgroundImageRetrieved), downloader, image);
            }
            else
            {
                HandleBackgroundImageRetrieved(downloader, image);
            }
        }

        /// <summary>
        /// Runs on the UI thread. If the control was disposed meanwhile, the decoded image is
        /// disposed so it does not leak. AutoSize is turned off so the label does not resize itself
        /// around its text. The client area takes the image size when the one-shot flag or
        /// FieldSizeEqualsBackgroundImageSize asks for it.
        /// </summary>
        private void HandleBackgroundImageRetrieved(DynamicUrlDownloader downloader, Image image)
        {
            if (Disposing || IsDisposed)
            {
                if (image != null)
                {
                    image.Dispose();
                }
                return;
            }
            // The previous image was already disposed by the BackgroundImageUrl setter before this
            // download began.
            _bgImage = image;
            this.AutoSize = false;
            if (_resizeWhenBackgroundImageRetrieved || FieldSizeEqualsBackgroundImageSize)
            {
                _resizeWhenBackgroundImageRetrieved = false;
                if (_bgImage != null)
                {
                    ClientSize = _bgImage.Size;
                }
            }
            downloader.Dispose();
            Invalidate();
        }

        /// <summary>
        /// Same eligibility checks and downloader setup as RetrieveBackgroundImageAsync, aimed at
        /// the highlighted image.
        /// </summary>
        private void RetrieveHighlightedImageAsync()
        {
            var canAttempt = !DynamicUrl.IsNullOrEmpty(HighlightedImageUrl);
            if (canAttempt && HighlightedImageUrl.IsFile(PlayerContext))
            {
                var url = HighlightedImageUrl.FindFile(PlayerContext);
                canAttempt = !string.IsNullOrEmpty(url) && File.Exists(url);
            }
            if (canAttempt)
            {
                var downloader = new DynamicUrlDownloader(HighlightedImageUrl.GetResolved(PlayerContext), PlayerContext,
                    Signage.Settings.DownloadService);
                downloader.FatalError += HighlightedImageDownloader_FatalError;
                downloader.Completed += HighlightedImageDownloader_Completed;
                downloader.ExecuteAsync();
            }
        }

        private void HighlightedImageDownloader_FatalError(object sender, FieldEventArgs<DynamicUrlDownloadException> e)
        {
            ((DynamicUrlDownloader)sender).Dispose();
        }

        /// <summary>
        /// Re-posts itself to the UI thread, so here the stream is decoded on the UI thread, unlike
        /// the background path. The image is stored only if the control still exists, and the
        /// downloader is disposed either way.
        /// </summary>
        private void HighlightedImageDownloader_Completed(object sender, FieldEventArgs<DynamicUrlDownloadResult> e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<object, FieldEventArgs<DynamicUrlDownloadResult>>(HighlightedImageDownloader_Completed), sender, e);
                return;
            }
            DynamicUrlDownloader downloader = (DynamicUrlDownloader)sender;
            if (!Disposing && !IsDisposed)
            {
                _highlightedImage = e.Value.Stream.ImageFromStream();
            }
            downloader.Dispose();
            Invalidate();
        }

        /// <summary>
        /// Same eligibility checks and downloader setup as RetrieveBackgroundImageAsync, aimed at
        /// the overlay image.
        /// </summary>
        private void RetrieveOverlayImageAsync()
        {
            var canAttempt = !DynamicUrl.IsNullOrEmpty(OverlayImageUrl);
            if (canAttempt && OverlayImageUrl.IsFile(PlayerContext))
            {
                var url = OverlayImageUrl.FindFile(PlayerContext);
                canAttempt = !string.IsNullOrEmpty(url) && File.Exists(url);
            }
            if (canAttempt)
            {
                var downloader = new DynamicUrlDownloader(OverlayImageUrl.GetResolved(PlayerContext), PlayerContext,
                    Signage.Settings.DownloadService);
                downloader.FatalError += OverlayImageDownloader_FatalError;
                downloader.Completed += OverlayImageDownloader_Completed;
                downloader.ExecuteAsync();
            }
        }

        private void OverlayImageDownloader_FatalError(object sender, FieldEventArgs<DynamicUrlDownloadException> e)
        {
            ((DynamicUrlDownloader)sender).Dispose();
        }

        /// <summary>
        /// Same UI-thread hop as the highlighted handler. The overlay is stored only while the
        /// control is alive.
        /// </summary>
        private void OverlayImageDownloader_Completed(object sender, FieldEventArgs<DynamicUrlDownloadResult> e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<object, FieldEventArgs<DynamicUrlDownloadResult>>(OverlayImageDownloader_Completed), sender, e);
                return;
            }
            DynamicUrlDownloader downloader = (DynamicUrlDownloader)sender;
            if (!Disposing && !IsDisposed)
            {
                _overlayImage = e.Value.Stream.ImageFromStream();
            }
            downloader.Dispose();
            Invalidate();
        }

        /// <summary>
        /// A null result means cancel. The resize-on-retrieve flag is set before the URL setter
        /// starts the download, and only when no background URL existed before and the subclass
        /// allows it. Replacing an existing image therefore keeps the field's size.
        /// </summary>
        private void BackgroundImageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DynamicUrl newUrl = ShowUrlBrowseDialog(BackgroundImageUrl,
                "Select Background Image");
            if (newUrl != null)
            {
                this._resizeWhenBackgroundImageRetrieved = BackgroundImageUrl == null &&
                                                           ResizeWhenBackgroundImageRetrieved;
                BackgroundImageUrl = newUrl;
            }
        }

        /// <summary>
        /// Hook for subclasses. Returning false stops a first-time background image from resizing
        /// the field.
        /// </summary>
        protected virtual bool ResizeWhenBackgroundImageRetrieved
        {
            get { return true; }
        }

        protected virtual void ClearBackgroundImageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            BackgroundImageUrl = null;
        }

        protected virtual void HighlightedImageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DynamicUrl newUrl;
            if ((newUrl = ShowUrlBrowseDialog(HighlightedImageUrl, "Select Highlighted Image")) != null)
            {
                HighlightedImageUrl = newUrl;
            }
        }

        protected virtual void ClearHighlightedImageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            HighlightedImageUrl = null;
        }

        protected virtual void OverlayImageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DynamicUrl newUrl;
            if ((newUrl = ShowUrlBrowseDialog(OverlayImageUrl, "Select Overlay Image")) != null)
            {
                OverlayImageUrl = newUrl;
            }
        }

        /// <summary>
        /// Opens the URL browser limited to image content and image extensions, starting from the
        /// current URL. It returns the chosen URL on OK and null on cancel, and callers treat null
        /// as no change.
        /// </summary>
        protected DynamicUrl ShowUrlBrowseDialog(DynamicUrl dynamicUrl, String caption)
        {
            DynamicUrl dUrl = null;
            var fileTypes = new List<Type> {typeof(ImageContent)};
            var viewModel = new UrlBrowseViewModel(PlayerContext, fileTypes, ContentManager.UI.Utilities.UiUtil.GetZalvatroCloudUrl(),
                MainFormControllerHost.HostedController);
            viewModel.SetDynamicUrl(dynamicUrl);
            viewModel.DialogCaption = caption;
            viewModel.ValidExtensions = ContentDescriptor.ValidFileExtensions(typeof(ImageContent));
            UrlBrowseDialog dialog = new UrlBrowseDialog(viewModel);
            bool? result = dialog.ShowFromWinForms(this);
            if (result.HasValue && result.Value)
            {
                dUrl = viewModel.DynamicUrl;
            }
            return dUrl;
        }

        protected virtual void ClearOverlayImageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OverlayImageUrl = null;
        }

        protected virtual void HighlightedFilterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string value = InputBox.Query("Highlight Filter", "Enter highlight filter:", HighlightedFilter, true, null);
            if (value != null)
            {
                HighlightedFilter = value;
            }
        }

        /// <summary>
        /// Owned list. The InteractiveBehaviors setter copies into it.
        /// </summary>
        private readonly IList<InteractiveClickBehavior> _interactiveBehaviors = new List<InteractiveClickBehavior>();

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable<InteractiveClickBehavior> InteractiveBehaviors
        {
            get { return _interactiveBehaviors; }
            // Clears and refills from the given sequence. Null simply empties the list.
            set
            {
                _interactiveBehaviors.Clear();
                if (value != null)
                {
                    foreach (InteractiveClickBehavior clickBehavior in value)
                    {
                        _interactiveBehaviors.Add(clickBehavior);
                    }
                }
            }
        }

        /// <summary>
        /// Adapts between the stored click behaviors and the trigger list the dialog edits. The
        /// getter wraps each behavior with ToList, so the dialog works on a separate list. The
        /// setter keeps only triggers whose event is interactive and stores their behaviors.
        /// </summary>
        private IEnumerable<TriggeredBehavior> InteractiveTrigger
        {
            get{
                return InteractiveBehaviors.Select(behavior =>
                    TriggeredBehavior.CreateInteractive(behavior)).ToList();
            }
            set
            {
                InteractiveBehaviors = value.Where(trigger => trigger.Event is InteractiveTriggerEvent).
                    Select(trigger => trigger.Behavior);
            }
        }

        /// <summary>
        /// The dialog is limited to the Interactivity event type and starts from the current
        /// behaviors. A scheduled item is attached when an ancestor format template is found. On
        /// OK, the edited triggers are filtered back into behaviors.
        /// </summary>
        protected virtual void InteractivityToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (TriggerPropertiesDialog dialog = new TriggerPropertiesDialog(PlayerContext, new ListBehaviorControlFactory())
            {
                AllowedEventTypes = new[] {TriggerEventType.Interactivity},
                Triggers = InteractiveTrigger,
                Text = "Interactivity"
            })
            {
                ScheduledFormatTemplate format = ContextualScheduledContent?.FindFirstAncestor<ScheduledFormatTemplate>();
                if (format != null)
                {
                    dialog.ScheduledItem = format;
                }

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    InteractiveTrigger = dialog.Triggers;
                }
            }
        }

        protected virtual void RowInteractivityToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OnRowInteractivityClick(EventArgs.Empty);
        }

        protected virtual void BringToFrontToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OnBringToFrontRequested(EventArgs.Empty);
        }

        protected virtual void SendToBackToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OnSendToBackRequested(EventArgs.Empty);
        }

        /// <summary>
        /// Only the nine leaf items are wired to this handler, so the tag is always a concrete
        /// alignment. The menu checks are refreshed right after.
        /// </summary>
        private void AlignmentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem mi = (ToolStripMenuItem)sender;
            TextAlign = (ContentAlignment) mi.Tag;
            UpdateAlignmentMenuItems();
        }

        /// <summary>
        /// The three row parents (Top, Middle, Bottom), tagged with their row's center alignment.
        /// </summary>
        private IEnumerable<ToolStripMenuItem> VerticalAlignmentMenuItems
        {
            get { return this.alignmentToolStripMenuItem.DropDownItems.Cast<ToolStripMenuItem>(); }
        }

        /// <summary>
        /// Yields the nine leaf items, three under each row parent, in menu order.
        /// </summary>
        private IEnumerable<ToolStripMenuItem> HorizontalAlignmentMenuItems
        {
            get
            {
                foreach (ToolStripMenuItem item in this.alignmentToolStripMenuItem.DropDownItems)
                {
                    foreach (ToolStripMenuItem subItem in item.DropDownItems)
                    {
                        yield return subItem;
                    }
                }
            }
        }

        /// <summary>
        /// Collapses an alignment to the center of its row. For example, MiddleRight gives
        /// MiddleCenter. Any value outside the top and middle rows, including the bottom row, gives
        /// BottomCenter.
        /// </summary>
        protected static ContentAlignment VerticalAlignmentFromHorizontal(ContentAlignment align)
        {
            switch (align)
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.TopCenter:
                case ContentAlignment.TopRight:
                    return ContentAlignment.TopCenter;

                case ContentAlignment.MiddleLeft:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.MiddleRight:
                    return ContentAlignment.MiddleCenter;

                default:
                    return ContentAlignment.BottomCenter;
            }
        }

        /// <summary>
        /// For example, with TextAlign BottomLeft, the Bottom parent and its Left leaf are checked.
        /// Top's parent and Top's Center leaf share the TopCenter tag but are updated in separate
        /// loops, so they do not interfere.
        /// </summary>
        private void UpdateAlignmentMenuItems()
        {
            ContentAlignment currentAlign = this.TextAlign;
            ContentAlignment currentVerticalAlign = VerticalAlignmentFromHorizontal(currentAlign);
            foreach (ToolStripMenuItem item in VerticalAlignmentMenuItems)
            {
                ContentAlignment align = (ContentAlignment) item.Tag;
                item.Checked = currentVerticalAlign == align;
            }
            foreach (ToolStripMenuItem item in HorizontalAlignmentMenuItems)
            {
                ContentAlignment align = (ContentAlignment) item.Tag;
                item.Checked = currentAlign == align;
            }
        }

        /// <summary>
        /// Handlers must set Cancel to false to enable row interactivity, because
        /// IsRowInteractivityEnabled starts the query with Cancel = true.
        /// </summary>
        public event CancelEventHandler QueryRowInteractivity;

        protected virtual void OnQueryRowInteractivity(CancelEventArgs e)
        {
            QueryRowInteractivity?.Invoke(this, e);
        }

        public event EventHandler RowInteractivityClick;

        protected virtual void OnRowInteractivityClick(EventArgs e)
        {
            RowInteractivityClick?.Invoke(this, e);
        }

        public event EventHandler BringToFrontRequested;

        protected virtual void OnBringToFrontRequested(EventArgs e)
        {
            BringToFrontRequested?.Invoke(this, e);
        }

        public event EventHandler SendToBackRequested;

        protected virtual void OnSendToBackRequested(EventArgs e)
        {
            SendToBackRequested?.Invoke(this, e);
        }

        public event EventHandler DeleteRequested;

        protected virtual void OnDeleteRequested(EventArgs e)
        {
            DeleteRequested?.Invoke(this, e);
        }

        public event EventHandler<EventArgs> CopyFieldRequested;

        protected virtual void OnCopyFieldRequested(EventArgs e)
        {
            CopyFieldRequested?.Invoke(this, e);
        }

        public event EventHandler<EventArgs> CopyFormatRequested;

        protected virtual void OnCopyFormatRequested(EventArgs e)
        {
            CopyFormatRequested?.Invoke(this, e);
        }

        public event EventHandler<EventArgs> PasteFormatRequested;

        protected virtual void OnPasteFormatRequested(EventArgs e)
        {
            PasteFormatRequested?.Invoke(this, e);
        }

        /// <summary>
        /// Handlers set Cancel to true to hide Paste Format. The argument starts with Cancel =
        /// false, so with no handler the item stays visible when its flags allow.
        /// </summary>
        public event EventHandler<CancelEventArgs> BeforeShowPasteFormat;

        protected virtual void OnBeforeShowPasteFormat(CancelEventArgs e)
        {
            BeforeShowPasteFormat?.Invoke(this, e);
        }

        private void DeleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OnDeleteRequested(EventArgs.Empty);
        }

        /// <summary>
        /// Lets the host paint whatever lies beneath the field, typically through
        /// PaintBackgroundImage, before the field's own background image and frame.
        /// </summary>
        public event PaintEventHandler NeedBackground;

        protected virtual void OnNeedBackground(PaintEventArgs e)
        {
            NeedBackground?.Invoke(this, e);
        }

        /// <summary>
        /// Maps the clip rectangle into the owner's client coordinates by way of screen
        /// coordinates, and uses that as the source region of an image drawn 1:1 over the owner.
        /// For example, a field at (50, 30) directly inside the owner with clip (0, 0, 10, 10)
        /// copies source (50, 30, 10, 10). A non-empty offset shifts the source region.
        /// </summary>
        public virtual void PaintBackgroundImage(Control owner, Image image, PaintEventArgs e, Point offset)
        {
            var screenClip = RectangleToScreen(e.ClipRectangle);
            if (offset != Point.Empty)
            {
                screenClip.Offset(offset);
            }
            var clientClip = owner.RectangleToClient(screenClip);
            e.Graphics.DrawImage(image, e.ClipRectangle, clientClip, GraphicsUnit.Pixel);
        }

        public virtual void PaintBackgroundImage(Control owner, Image image, PaintEventArgs e)
        {
            PaintBackgroundImage(owner, image, e, Point.Empty);
        }

        private void ContextMenuStrip1_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            InvalidateMenuButton();
        }

        /// <summary>
        /// Skips hidden items, stops at the first visible non-separator, and hides a separator that
        /// turns out to be the first visible item. For example, if everything above the separator
        /// is hidden, it is hidden too.
        /// </summary>
        private void ContextMenuStrip1_Opened(object sender, EventArgs e)
        {
            /*
             * We have to look for separators, which shouldn't be shown if they
             * are the first visible item in the menu.
             */
            foreach (ToolStripItem item in contextMenuStrip1.Items)
            {
                if (!item.Visible)
                {
                    continue;
                }
                if (!(item is ToolStripSeparator))
                {
                    break;
                }
                item.Visible = false;
                return;
            }
        }

        protected ScheduledContent ContextualScheduledContent
        {
            get { return null; }
        }

        /// <summary>
        /// The host is asked about pasting first, because Paste Format's visibility depends on that
        /// answer. Each item's visibility is then recomputed from its capability flag on every
        /// opening, so flag changes take effect the next time the menu opens.
        /// </summary>
        protected virtual void ContextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            CancelEventArgs eventArgs = new CancelEventArgs();
            OnBeforeShowPasteFormat(eventArgs);

            toolStripSeparator1.Visible = CanDelete;
            deleteToolStripMenuItem.Visible = CanDelete;
            conversionToolStripMenuItem.Visible = CanConvertText;
            backgroundImageToolStripMenuItem.Visible = CanSetBackgroundImage;
            clearBackgroundImageToolStripMenuItem.Visible =
                !DynamicUrl.IsNullOrEmpty(BackgroundImageUrl) && CanSetBackgroundImage;

            highlightedImageToolStripMenuItem.Visible = CanSetHighlightedImage;
            clearHighlightedImageToolStripMenuItem.Visible =
                !DynamicUrl.IsNullOrEmpty(HighlightedImageUrl) && CanSetHighlightedImage;

            overlayImageToolStripMenuItem.Visible = CanSetOverlayImage;
            clearOverlayImageToolStripMenuItem.Visible =
                !DynamicUrl.IsNullOrEmpty(OverlayImageUrl) && CanSetOverlayImage;

            highlightedFilterToolStripMenuItem.Visible = CanSetHighlightedImage;

            interactivityToolStripMenuItem.Visible = CanSetInteractivity;
            rowInteractivityToolStripMenuItem.Visible = CanSetRowInteractivity;
            // Enabled state comes from the cached query in IsRowInteractivityEnabled.
            if (CanSetRowInteractivity)
            {
                rowInteractivityToolStripMenuItem.Enabled = IsRowInteractivityEnabled;
            }

            leadingToolStripMenuItem.Visible = CanSetLeading && CanShowTextFormatMenuItems;
            textFormatVariableMenuItem.Visible = CanSetTextFormatVariable && CanShowTextFormatMenuItems;
            alignmentToolStripMenuItem.Visible = CanAlignText && CanShowTextFormatMenuItems;
            fontToolStripMenuItem.Visible = CanEditFont && CanShowTextFormatMenuItems;
            sizeBehaviorToolStripMenuItem.Visible = CanSetSizeBehavior;
            paginationToolStripMenuItem.Visible = CanSetPagination;
            foreColorToolStripMenuItem.Visible = CanEditForeColor && CanShowTextFormatMenuItems;
            frameToolStripMenuItem.Visible = CanEditFrame && CanShowTextFormatMenuItems;
            copyFormatToolStripMenuItem.Visible = CanCopyFormat;
            // Paste Format appears when copying formats is allowed or paste is explicitly allowed,
            // and only if no BeforeShowPasteFormat handler vetoed it.
            pasteFormatToolStripMenuItem.Visible = (CanCopyFormat || CanOverridePasteFormat) && !eventArgs.Cancel;
            copyToolStripMenuItem.Visible = CanCopy;
            sendToBackToolStripMenuItem.Visible = CanBringToFrontAndSendToBack;
            bringToFrontToolStripMenuItem.Visible = CanBringToFrontAndSendToBack;
        }

        /// <summary>
        /// Invalidates just the arrow's rectangle to avoid repainting the whole field on mouse
        /// enter, leave and menu close.
        /// </summary>
        protected virtual void InvalidateMenuButton()
        {
            Invalidate(MenuButtonBounds);
        }

        /// <summary>
        /// While editing, nothing is painted so the editor child stands alone. Otherwise the base
        /// text is drawn, then the overlay image on top, then the menu arrow if the mouse is
        /// currently over the control.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!IsEditing)
            {
                base.OnPaint(e);
                DrawOverlayImage(e);
                if (this.RectangleToScreen(this.ClientRectangle).Contains(MousePosition))
                {
                    e.Graphics.DrawImage(MenuButtonImage, MenuButtonBounds);
                }
            }
        }

        /// <summary>
        /// Stretches the whole image to the client rectangle, ignoring aspect ratio.
        /// </summary>
        protected virtual void DrawBgImage(PaintEventArgs pevent)
        {
            if (_bgImage != null)
            {
                Rectangle source = new Rectangle(
                                                 0, 0, _bgImage.Width, _bgImage.Height);
                Rectangle target = this.ClientRectangle;
                pevent.Graphics.DrawImage(_bgImage, target, source, GraphicsUnit.Pixel);
            }
        }

        protected virtual void DrawHighlightedImage(PaintEventArgs pevent)
        {
            if (_highlightedImage != null)
            {
                Rectangle source = new Rectangle(
                                                 0, 0, _highlightedImage.Width, _highlightedImage.Height);
                Rectangle target = this.ClientRectangle;
                pevent.Graphics.DrawImage(_highlightedImage, target, source, GraphicsUnit.Pixel);
            }
        }

        protected virtual void DrawOverlayImage(PaintEventArgs pevent)
        {
            if (_overlayImage != null)
            {
                Rectangle source = new Rectangle(
                                                 0, 0, _overlayImage.Width, _overlayImage.Height);
                Rectangle target = this.ClientRectangle;
                pevent.Graphics.DrawImage(_overlayImage, target, source, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// Painting order is system background, then host-supplied background via NeedBackground,
        /// then the field's own background image, then the frame. A dotted border is drawn when
        /// there is no frame, so frameless fields stay visible in the editor.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            base.OnPaintBackground(pevent);
            OnNeedBackground(pevent);
            DrawBgImage(pevent);

            if (Frame == null)
            {
                ControlPaint.DrawBorder(pevent.Graphics, ClientRectangle,
                                        SystemColors.ControlDarkDark, ButtonBorderStyle.Dotted
                                       );
                return;
            }
            LabelFramePainter.Paint(Frame, pevent.Graphics, ClientRectangle);
        }

        public event EventHandler EditBegin;

        protected virtual void OnEditBegin(EventArgs e)
        {
            EditBegin?.Invoke(this, e);
        }

        public event EventHandler EditCommit;

        protected virtual void OnEditCommit(EventArgs e)
        {
            EditCommit?.Invoke(this, e);
        }

        public event EventHandler EditCancel;

        protected virtual void OnEditCancel(EventArgs e)
        {
            EditCancel?.Invoke(this, e);
        }

        /// <summary>
        /// For the key message code tested here, a key the editor claims is reported as handled.
        /// Command-key processing, such as the Copy item's Ctrl+C shortcut, then does not consume
        /// it.
        /// </summary>
        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, Keys keyData)
        {
            if ((msg.Msg == 0x100) && (Editor != null) && Editor.HandlesKeyCode(keyData))
            {
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// The message code tested here is not passed to the base control. It is rerouted into
        /// OnMouseDown as a single left-button press at the coordinates unpacked from LParam, so it
        /// follows the normal press logic for commit, menu and resize.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            if (m.Msg == 0x0203)
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, ContentManager.Util.Forms.SignedLOWORD(m.LParam),
                    ContentManager.Util.Forms.SignedHIWORD(m.LParam), 0));
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            RaisePropertyChanged(LocationPropertyName);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            RaisePropertyChanged(SizePropertyName);
        }

        /// <summary>
        /// While editing, outside changes to Text are mirrored into the editor so a later commit
        /// does not overwrite them. CommitEdit clears the flag first to avoid echoing its own
        /// assignment back.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            if (_isEditing && Editor != null)
            {
                Editor.Value = this.Text;
            }
            base.OnTextChanged(e);
            RaisePropertyChanged(TextPropertyName);
        }

        protected override void OnTextAlignChanged(EventArgs e)
        {
            base.OnTextAlignChanged(e);
            RaisePropertyChanged(AlignmentPropertyName);
        }

        protected override void OnForeColorChanged(EventArgs e)
        {
            base.OnForeColorChanged(e);
            RaisePropertyChanged(ForeColorPropertyName);
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Skips building the event args when nobody is subscribed, and otherwise goes through the
        /// virtual OnPropertyChanged so subclasses can intercept.
        /// </summary>
        protected void RaisePropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// The tag was set when AvailableSizeBehaviors built the item. The SizeBehavior setter
        /// re-checks the menu and notifies.
        /// </summary>
        private void SizeBehaviorMenuItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem mi = (ToolStripMenuItem) sender;
            SizeBehavior = (TextSizeBehavior) mi.Tag;
        }

        /// <summary>
        /// Starts all three downloads once a handle exists, covering URLs that were assigned
        /// earlier and only stored.
        /// </summary>
        private void FieldControl_HandleCreated(object sender, EventArgs e)
        {
            RetrieveBackgroundImageAsync();
            RetrieveHighlightedImageAsync();
            RetrieveOverlayImageAsync();
        }

        /// <summary>
        /// Lets callers open a dialog by key string, which must match exactly, including case.
        /// Handlers receive null event args, and unknown keys do nothing.
        /// </summary>
        public void TriggerDialog(string dialogType)
        {
            switch (dialogType)
            {
                case "RowInteractivity":
                    RowInteractivityToolStripMenuItem_Click(this, null);
                    break;
                case "HighlightImage":
                    HighlightedImageToolStripMenuItem_Click(this, null);
                    break;
                case "Pagination":
                    PaginationToolStripMenuItem_Click(this, null);
                    break;
                case "DataType":
                    ConversionToolStripMenuItem_Click(this, null);
                    break;
                case "HightlightFilter":
                    HighlightedFilterToolStripMenuItem_Click(this, null);
                    break;
                case "Interactivity":
                    InteractivityToolStripMenuItem_Click(this, null);
                    break;
            }
        }

        #region IResizable

        /// <summary>
        /// Unscaled bounds that ScaleBounds multiplies from. AdjustActualBounds shifts them by
        /// deltas. For example, (10, 10, 100, 20) adjusted by (5, 0, 10, 0) becomes (15, 10, 110,
        /// 20).
        /// </summary>
        public Rectangle ActualBounds { get; set; }
        public Point PreviousLocation { get; set; }
        public Size PreviousSize { get; set; }

        public void AdjustActualBounds(int deltaX, int deltaY, int deltaWidth, int deltaHeight)
        {
            ActualBounds = new Rectangle(ActualBounds.X + deltaX,
                ActualBounds.Y + deltaY,
                ActualBounds.Width + deltaWidth,
                ActualBounds.Height + deltaHeight);
        }

        /// <summary>
        /// Each coordinate of ActualBounds is multiplied by the decimal scale and truncated toward
        /// zero. For example, X = 15 at scale 1.5 gives 22, and Width = 101 at 0.5 gives 50. The
        /// result is recorded as the previous location and size, then applied. Size is notified
        /// explicitly even if Bounds did not change.
        /// </summary>
        public void ScaleBounds(decimal scale)
        {
            Rectangle newBounds = new Rectangle(
                (int)(ActualBounds.X * scale),
                (int)(ActualBounds.Y * scale),
                (int)(ActualBounds.Width * scale),
                (int)(ActualBounds.Height * scale));

            PreviousLocation = newBounds.Location;
            PreviousSize = newBounds.Size;
            Bounds = newBounds;
            RaisePropertyChanged(SizePropertyName);
        }

        #endregion IResizable

        #region IDisposable

        /// <summary>
        /// Releases the background image and the designer components container, which owns the
        /// context menu, before base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeBgImage();
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion IDisposable

        #region Designer Generated Code

        private IContainer components;
        private ToolStripMenuItem fontToolStripMenuItem;
        private ToolStripMenuItem sizeBehaviorToolStripMenuItem;
        private ToolStripMenuItem paginationToolStripMenuItem;
        private ToolStripMenuItem foreColorToolStripMenuItem;
        private ToolStripMenuItem frameToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem deleteToolStripMenuItem;
        protected ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem alignmentToolStripMenuItem;
        private ToolStripMenuItem alignTopToolStripMenuItem;
        private ToolStripMenuItem alignMiddleToolStripMenuItem;
        private ToolStripMenuItem alignBottomToolStripMenuItem;
        private ToolStripMenuItem alignTopLeftToolStripMenuItem;
        private ToolStripMenuItem alignTopCenterToolStripMenuItem;
        private ToolStripMenuItem alignTopRightToolStripMenuItem;
        private ToolStripMenuItem alignMiddleLeftToolStripMenuItem;
        private ToolStripMenuItem alignMiddleCenterToolStripMenuItem;
        private ToolStripMenuItem alignMiddleRightToolStripMenuItem;
        private ToolStripMenuItem alignBottomLeftToolStripMenuItem;
        private ToolStripMenuItem alignBottomCenterToolStripMenuItem;
        private ToolStripMenuItem alignBottomRightToolStripMenuItem;
        protected ToolStripMenuItem conversionToolStripMenuItem;
        protected ToolStripMenuItem backgroundImageToolStripMenuItem;
        protected ToolStripMenuItem clearBackgroundImageToolStripMenuItem;
        protected ToolStripMenuItem highlightedImageToolStripMenuItem;
        protected ToolStripMenuItem clearHighlightedImageToolStripMenuItem;
        protected ToolStripMenuItem overlayImageToolStripMenuItem;
        protected ToolStripMenuItem clearOverlayImageToolStripMenuItem;
        protected ToolStripMenuItem highlightedFilterToolStripMenuItem;
        protected ToolStripMenuItem interactivityToolStripMenuItem;
        protected ToolStripMenuItem rowInteractivityToolStripMenuItem;
        protected ToolStripMenuItem bringToFrontToolStripMenuItem;
        protected ToolStripMenuItem sendToBackToolStripMenuItem;
        private ToolStripMenuItem copyFormatToolStripMenuItem;
        private ToolStripMenuItem pasteFormatToolStripMenuItem;
        private ToolStripMenuItem copyToolStripMenuItem;
        private ToolStripMenuItem textFormatVariableMenuItem;
        private ToolStripMenuItem leadingToolStripMenuItem;

        /// <summary>
        /// Builds the context menu. The order passed to AddRange is the order shown. Only the nine
        /// alignment leaves are wired to AlignmentToolStripMenuItem_Click, and the size-behavior
        /// submenu is filled later by AvailableSizeBehaviors. UseMnemonic is turned off so an
        /// ampersand in field text is shown literally.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            fontToolStripMenuItem = new ToolStripMenuItem();
            sizeBehaviorToolStripMenuItem = new ToolStripMenuItem();
            paginationToolStripMenuItem = new ToolStripMenuItem();
            foreColorToolStripMenuItem = new ToolStripMenuItem();
            frameToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator1 = new ToolStripSeparator();
            deleteToolStripMenuItem = new ToolStripMenuItem();
            contextMenuStrip1 = new ContextMenuStrip(components);
            alignmentToolStripMenuItem = new ToolStripMenuItem();
            alignTopToolStripMenuItem = new ToolStripMenuItem();
            alignTopLeftToolStripMenuItem = new ToolStripMenuItem();
            alignTopCenterToolStripMenuItem = new ToolStripMenuItem();
            alignTopRightToolStripMenuItem = new ToolStripMenuItem();
            alignMiddleToolStripMenuItem = new ToolStripMenuItem();
            alignMiddleLeftToolStripMenuItem = new ToolStripMenuItem();
            alignMiddleCenterToolStripMenuItem = new ToolStripMenuItem();
            alignMiddleRightToolStripMenuItem = new ToolStripMenuItem();
            alignBottomToolStripMenuItem = new ToolStripMenuItem();
            alignBottomLeftToolStripMenuItem = new ToolStripMenuItem();
            alignBottomCenterToolStripMenuItem = new ToolStripMenuItem();
            alignBottomRightToolStripMenuItem = new ToolStripMenuItem();
            textFormatVariableMenuItem = new ToolStripMenuItem();
            conversionToolStripMenuItem = new ToolStripMenuItem();
            backgroundImageToolStripMenuItem = new ToolStripMenuItem();
            clearBackgroundImageToolStripMenuItem = new ToolStripMenuItem();
            highlightedImageToolStripMenuItem = new ToolStripMenuItem();
            clearHighlightedImageToolStripMenuItem = new ToolStripMenuItem();
            overlayImageToolStripMenuItem = new ToolStripMenuItem();
            clearOverlayImageToolStripMenuItem = new ToolStripMenuItem();
            highlightedFilterToolStripMenuItem = new ToolStripMenuItem();
            interactivityToolStripMenuItem = new ToolStripMenuItem();
            rowInteractivityToolStripMenuItem = new ToolStripMenuItem();
            bringToFrontToolStripMenuItem = new ToolStripMenuItem();
            sendToBackToolStripMenuItem = new ToolStripMenuItem();
            copyFormatToolStripMenuItem = new ToolStripMenuItem();
            pasteFormatToolStripMenuItem = new ToolStripMenuItem();
            copyToolStripMenuItem = new ToolStripMenuItem();
            leadingToolStripMenuItem = new ToolStripMenuItem();
            contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // fontToolStripMenuItem
            // 
            fontToolStripMenuItem.Image = Resources.FontImage;
            fontToolStripMenuItem.Name = "fontToolStripMenuItem";
            fontToolStripMenuItem.Size = new Size(204, 22);
            fontToolStripMenuItem.Text = "&Font";
            fontToolStripMenuItem.Click += FontToolStripMenuItem_Click;
            // 
            // sizeBehaviorToolStripMenuItem
            // 
            sizeBehaviorToolStripMenuItem.Name = "sizeBehaviorToolStripMenuItem";
            sizeBehaviorToolStripMenuItem.Size = new Size(204, 22);
            sizeBehaviorToolStripMenuItem.Text = "&Size Behavior";
            // 
            // paginationToolStripMenuItem
            // 
            paginationToolStripMenuItem.Name = "paginationToolStripMenuItem";
            paginationToolStripMenuItem.Size = new Size(204, 22);
            paginationToolStripMenuItem.Text = "&Pagination";
            paginationToolStripMenuItem.Click += PaginationToolStripMenuItem_Click;
            // 
            // foreColorToolStripMenuItem
            // 
            foreColorToolStripMenuItem.Image = Resources.ChooseColorImage;
            foreColorToolStripMenuItem.Name = "foreColorToolStripMenuItem";
            foreColorToolStripMenuItem.Size = new Size(204, 22);
            foreColorToolStripMenuItem.Text = "Font &Color";
            foreColorToolStripMenuItem.Click += ForeColorToolStripMenuItem_Click;
            // 
            // frameToolStripMenuItem
            // 
            frameToolStripMenuItem.Name = "frameToolStripMenuItem";
            frameToolStripMenuItem.Size = new Size(204, 22);
            frameToolStripMenuItem.Text = "Fra&me";
            frameToolStripMenuItem.Click += FrameToolStripMenuItem_Click;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new Size(201, 6);
            // 
            // deleteToolStripMenuItem
            // 
            deleteToolStripMenuItem.Image = Resources.DeleteHS;
            deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            deleteToolStripMenuItem.Size = new Size(204, 22);
            deleteToolStripMenuItem.Text = "&Delete";
            deleteToolStripMenuItem.Click += DeleteToolStripMenuItem_Click;
            // 
            // contextMenuStrip1
            // 
            contextMenuStrip1.Items.AddRange(new ToolStripItem[] {fontToolStripMenuItem, sizeBehaviorToolStripMenuItem, foreColorToolStripMenuItem, frameToolStripMenuItem, alignmentToolStripMenuItem, leadingToolStripMenuItem, textFormatVariableMenuItem, paginationToolStripMenuItem, conversionToolStripMenuItem, backgroundImageToolStripMenuItem, clearBackgroundImageToolStripMenuItem, highlightedImageToolStripMenuItem, clearHighlightedImageToolStripMenuItem, overlayImageToolStripMenuItem, clearOverlayImageToolStripMenuItem, highlightedFilterToolStripMenuItem, interactivityToolStripMenuItem, rowInteractivityToolStripMenuItem, bringToFrontToolStripMenuItem, sendToBackToolStripMenuItem, copyFormatToolStripMenuItem, pasteFormatToolStripMenuItem, copyToolStripMenuItem, toolStripSeparator1, deleteToolStripMenuItem});
            contextMenuStrip1.Name = "contextMenuStrip1";
            contextMenuStrip1.Size = new Size(205, 538);
            contextMenuStrip1.Closed += ContextMenuStrip1_Closed;
            contextMenuStrip1.Opening += ContextMenuStrip1_Opening;
            contextMenuStrip1.Opened += ContextMenuStrip1_Opened;
            // 
            // alignmentToolStripMenuItem
            // 
            alignmentToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {alignTopToolStripMenuItem, alignMiddleToolStripMenuItem, alignBottomToolStripMenuItem});
            alignmentToolStripMenuItem.Name = "alignmentToolStripMenuItem";
            alignmentToolStripMenuItem.Size = new Size(204, 22);
            alignmentToolStripMenuItem.Text = "&Alignment";
            // 
            // alignTopToolStripMenuItem
            // 
            alignTopToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {alignTopLeftToolStripMenuItem, alignTopCenterToolStripMenuItem, alignTopRightToolStripMenuItem});
            alignTopToolStripMenuItem.Name = "alignTopToolStripMenuItem";
            alignTopToolStripMenuItem.Size = new Size(114, 22);
            alignTopToolStripMenuItem.Text = "&Top";
            // 
            // alignTopLeftToolStripMenuItem
            // 
            alignTopLeftToolStripMenuItem.Image = Resources.AlignLeft;
            alignTopLeftToolStripMenuItem.Name = "alignTopLeftToolStripMenuItem";
            alignTopLeftToolStripMenuItem.Size = new Size(109, 22);
            alignTopLeftToolStripMenuItem.Text = "&Left";
            alignTopLeftToolStripMenuItem.Click += AlignmentToolStripMenuItem_Click;
            // 
            // alignTopCenterToolStripMenuItem
            // 
            alignTopCenterToolStripMenuItem.Image = Resources.AlignCenter;
            alignTopCenterToolStripMenuItem.Name = "alignTopCenterToolStripMenuItem";
            alignTopCenterToolStripMenuItem.Size = new Size(109, 22);
            alignTopCenterToolStripMenuItem.Text = "&Center";
            alignTopCenterToolStripMenuItem.Click += AlignmentToolStripMenuItem_Click;
            // 
            // alignTopRightToolStripMenuItem
            // 
            alignTopRightToolStripMenuItem.Image = Resources.AlignRight;
            alignTopRightToolStripMenuItem.Name = "alignTopRightToolStripMenuItem";
            alignTopRightToolStripMenuItem.Size = new Size(109, 22);
            alignTopRightToolStripMenuItem.Text = "&Right";
            alignTopRightToolStripMenuItem.Click += AlignmentToolStripMenuItem_Click;
            // 
            // alignMiddleToolStripMenuItem
            // 
            alignMiddleToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {alignMiddleLeftToolStripMenuItem, alignMiddleCenterToolStripMenuItem, alignMiddleRightToolStripMenuItem});
            alignMiddleToolStripMenuItem.Name = "alignMiddleToolStripMenuItem";
            alignMiddleToolStripMenuItem.Size = new Size(114, 22);
            alignMiddleToolStripMenuItem.Text = "&Middle";
            // 
            // alignMiddleLeftToolStripMenuItem
            // 
            alignMiddleLeftToolStripMenuItem.Image = Resources.AlignLeft;
            alignMiddleLeftToolStripMenuItem.Name = "alignMiddleLeftToolStripMenuItem";
            alignMiddleLeftToolStripMenuItem.Size = new Size(109, 22);
            alignMiddleLeftToolStripMenuItem.Text = "&Left";
            alignMiddleLeftToolStripMenuItem.Click += AlignmentToolStripMenuItem_Click;
            // 
            // alignMiddleCenterToolStripMenuItem
            // 
            alignMiddleCenterToolStripMenuItem.Image = Resources.AlignCenter;
            alignMiddleCenterToolStripMenuItem.Name = "alignMiddleCenterToolStripMenuItem";
            alignMiddleCenterToolStripMenuItem.Size = new Size(109, 22);
            alignMiddleCenterToolStripMenuItem.Text = "&Center";
            alignMiddleCenterToolStripMenuItem.Click += AlignmentToolStripMenuItem_Click;
            // 
            // alignMiddleRightToolStripMenuItem
            // 
            alignMiddleRightToolStripMenuItem.Image = Resources.AlignRight;
            alignMiddleRightToolStripMenuItem.Name = "alignMiddleRightToolStripMenuItem";
            alignMiddleRightToolStripMenuItem.Size = new Size(109, 22);
            alignMiddleRightToolStripMenuItem.Text = "&Right";
            alignMiddleRightToolStripMenuItem.Click += AlignmentToolStripMenuItem_Click;
            // 
            // alignBottomToolStripMenuItem
            // 
            alignBottomToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {alignBottomLeftToolStripMenuItem, alignBottomCenterToolStripMenuItem, alignBottomRightToolStripMenuItem});
            alignBottomToolStripMenuItem.Name = "alignBottomToolStripMenuItem";
            alignBottomToolStripMenuItem.Size = new Size(114, 22);
            alignBottomToolStripMenuItem.Text = "&Bottom";
            // 
            // alignBottomLeftToolStripMenuItem
            // 
            alignBottomLeftToolStripMenuItem.Image = Resources.AlignLeft;
            alignBottomLeftToolStripMenuItem.Name = "alignBottomLeftToolStripMenuItem";
            alignBottomLeftToolStripMenuItem.Size = new Size(109, 22);
            alignBottomLeftToolStripMenuItem.Text = "&Left";
            alignBottomLeftToolStripMenuItem.Click += AlignmentToolStripMenuItem_Click;
            // 
            // alignBottomCenterToolStripMenuItem
            // 
            alignBottomCenterToolStripMenuItem.Image = Resources.AlignCenter;
            alignBottomCenterToolStripMenuItem.Name = "alignBottomCenterToolStripMenuItem";
            alignBottomCenterToolStripMenuItem.Size = new Size(109, 22);
            alignBottomCenterToolStripMenuItem.Text = "&Center";
            alignBottomCenterToolStripMenuItem.Click += AlignmentToolStripMenuItem_Click;
            // 
            // alignBottomRightToolStripMenuItem
            // 
            alignBottomRightToolStripMenuItem.Image = Resources.AlignRight;
            alignBottomRightToolStripMenuItem.Name = "alignBottomRightToolStripMenuItem";
            alignBottomRightToolStripMenuItem.Size = new Size(109, 22);
            alignBottomRightToolStripMenuItem.Text = "&Right";
            alignBottomRightToolStripMenuItem.Click += AlignmentToolStripMenuItem_Click;
            // 
            // textFormatVariableMenuItem
            // 
            textFormatVariableMenuItem.Name = "textFormatVariableMenuItem";
            textFormatVariableMenuItem.Size = new Size(204, 22);
            textFormatVariableMenuItem.Text = "Text Format &Variable";
            textFormatVariableMenuItem.Click += TextFormatVariableMenuItem_Click;
            // 
            // conversionToolStripMenuItem
            // 
            conversionToolStripMenuItem.Name = "conversionToolStripMenuItem";
            conversionToolStripMenuItem.Size = new Size(204, 22);
            conversionToolStripMenuItem.Text = "F&ormatting";
            conversionToolStripMenuItem.Click += ConversionToolStripMenuItem_Click;
            // 
            // backgroundImageToolStripMenuItem
            // 
            backgroundImageToolStripMenuItem.Name = "backgroundImageToolStripMenuItem";
            backgroundImageToolStripMenuItem.Size = new Size(204, 22);
            backgroundImageToolStripMenuItem.Text = "&Background Image";
            backgroundImageToolStripMenuItem.Click += BackgroundImageToolStripMenuItem_Click;
            // 
            // clearBackgroundImageToolStripMenuItem
            // 
            clearBackgroundImageToolStripMenuItem.Name = "clearBackgroundImageToolStripMenuItem";
            clearBackgroundImageToolStripMenuItem.Size = new Size(204, 22);
            clearBackgroundImageToolStripMenuItem.Text = "C&lear Background Image";
            clearBackgroundImageToolStripMenuItem.Click += ClearBackgroundImageToolStripMenuItem_Click;
            // 
            // highlightedImageToolStripMenuItem
            // 
            highlightedImageToolStripMenuItem.Name = "highlightedImageToolStripMenuItem";
            highlightedImageToolStripMenuItem.Size = new Size(204, 22);
            highlightedImageToolStripMenuItem.Text = "&Highlighted Image";
            highlightedImageToolStripMenuItem.Click += HighlightedImageToolStripMenuItem_Click;
            // 
            // clearHighlightedImageToolStripMenuItem
            // 
            clearHighlightedImageToolStripMenuItem.Name = "clearHighlightedImageToolStripMenuItem";
            clearHighlightedImageToolStripMenuItem.Size = new Size(204, 22);
            clearHighlightedImageToolStripMenuItem.Text = "Clear H&ighlighted Image";
            clearHighlightedImageToolStripMenuItem.Click += ClearHighlightedImageToolStripMenuItem_Click;
            // 
            // overlayImageToolStripMenuItem
            // 
            overlayImageToolStripMenuItem.Name = "overlayImageToolStripMenuItem";
            overlayImageToolStripMenuItem.Size = new Size(204, 22);
            overlayImageToolStripMenuItem.Text = "&Overlay Image";
            overlayImageToolStripMenuItem.Click += OverlayImageToolStripMenuItem_Click;
            // 
            // clearOverlayImageToolStripMenuItem
            // 
            clearOverlayImageToolStripMenuItem.Name = "clearOverlayImageToolStripMenuItem";
            clearOverlayImageToolStripMenuItem.Size = new Size(204, 22);
            clearOverlayImageToolStripMenuItem.Text = "Clear O&verlay Image";
            clearOverlayImageToolStripMenuItem.Click += ClearOverlayImageToolStripMenuItem_Click;
            // 
            // highlightedFilterToolStripMenuItem
            // 
            highlightedFilterToolStripMenuItem.Name = "highlightedFilterToolStripMenuItem";
            highlightedFilterToolStripMenuItem.Size = new Size(204, 22);
            highlightedFilterToolStripMenuItem.Text = "Hi&ghlight Filter";
            highlightedFilterToolStripMenuItem.Click += HighlightedFilterToolStripMenuItem_Click;
            // 
            // interactivityToolStripMenuItem
            // 
            interactivityToolStripMenuItem.Name = "interactivityToolStripMenuItem";
            interactivityToolStripMenuItem.Size = new Size(204, 22);
            interactivityToolStripMenuItem.Text = "&Interactivity";
            interactivityToolStripMenuItem.Click += InteractivityToolStripMenuItem_Click;
            // 
            // rowInteractivityToolStripMenuItem
            // 
            rowInteractivityToolStripMenuItem.Name = "rowInteractivityToolStripMenuItem";
            rowInteractivityToolStripMenuItem.Size = new Size(204, 22);
            rowInteractivityToolStripMenuItem.Text = "&Row Interactivity";
            rowInteractivityToolStripMenuItem.Click += RowInteractivityToolStripMenuItem_Click;
            // 
            // bringToFrontToolStripMenuItem
            // 
            bringToFrontToolStripMenuItem.Name = "bringToFrontToolStripMenuItem";
            bringToFrontToolStripMenuItem.Size = new Size(204, 22);
            bringToFrontToolStripMenuItem.Text = "&Bring to Front";
            bringToFrontToolStripMenuItem.Click += BringToFrontToolStripMenuItem_Click;
            // 
            // sendToBackToolStripMenuItem
            // 
            sendToBackToolStripMenuItem.Name = "sendToBackToolStripMenuItem";
            sendToBackToolStripMenuItem.Size = new Size(204, 22);
            sendToBackToolStripMenuItem.Text = "&Send to Back";
            sendToBackToolStripMenuItem.Click += SendToBackToolStripMenuItem_Click;
            // 
            // copyFormatToolStripMenuItem
            // 
            copyFormatToolStripMenuItem.Name = "copyFormatToolStripMenuItem";
            copyFormatToolStripMenuItem.Size = new Size(204, 22);
            copyFormatToolStripMenuItem.Text = "Copy Format";
            copyFormatToolStripMenuItem.Click += CopyFormatToolStripMenuItem_Click;
            // 
            // pasteFormatToolStripMenuItem
            // 
            pasteFormatToolStripMenuItem.Name = "pasteFormatToolStripMenuItem";
            pasteFormatToolStripMenuItem.Size = new Size(204, 22);
            pasteFormatToolStripMenuItem.Text = "Paste Format";
            pasteFormatToolStripMenuItem.Click += PasteFormatToolStripMenuItem_Click;
            // 
            // copyToolStripMenuItem
            // 
            copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            copyToolStripMenuItem.ShortcutKeys = Keys.C | Keys.Control;
            copyToolStripMenuItem.Size = new Size(204, 22);
            copyToolStripMenuItem.Text = "&Copy";
            copyToolStripMenuItem.Click += CopyToolStripMenuItem_Click;
            // 
            // leadingToolStripMenuItem
            // 
            leadingToolStripMenuItem.Name = "leadingToolStripMenuItem";
            leadingToolStripMenuItem.Size = new Size(204, 22);
            leadingToolStripMenuItem.Text = "&Leading";
            leadingToolStripMenuItem.Click += LeadingToolStripMenuItem_Click;
            this.UseMnemonic = false;
            contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region Explicit Interface Implementations

        /// <summary>
        /// The ITrackable members forward directly to the control's own Location, Size, Bounds,
        /// Parent and Tag, so a tracker moving the field moves the real control.
        /// </summary>
        Point ITrackable.Location
        {
            get { return Location; }
            set { Location = value; }
        }

        Size ITrackable.Size
        {
            get { return Size; }
            set { Size = value; }
        }

        Rectangle ITrackable.Bounds
        {
            get { return Bounds; }
            set { Bounds = value; }
        }

        Control ITrackable.Parent
        {
            get { return Parent; }
        }

        object ITrackable.Tag
        {
            get { return Tag; }
            set { Tag = value; }
        }

        #endregion Explicit Interface Implementations
    }
}
