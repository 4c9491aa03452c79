/*
 * Implements a WinForms label that works as an editable, resizable text field on a design surface.
 * Clicking starts in-place editing through a pluggable IFieldEditor. Dragging within 5 pixels of
 * the right or bottom edge resizes it. A context menu, opened by right click or by the arrow drawn
 * at the top right while hovering, edits font, color, frame, alignment, leading, size behavior,
 * images, interactivity and more. Formatting lives partly in the Label's own Font, ForeColor and
 * TextAlign and partly in private WPF-style font fields, and CreateTextFormat and SetTextFormat
 * pack these into and out of a TextFormat. Background, highlighted and overlay images are given as
 * DynamicUrls, fetched asynchronously once the window handle exists, then marshalled to the UI
 * thread for painting. UISettings must be assigned before PlayerContext, the dialogs or image
 * loading are used, since all of them read through it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.Forms.Controls;
using ContentManager.UI.Forms.Properties;
using ContentManager.UI.Forms.Triggers;
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.Shared.Triggers;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.UtilWpf.ViewModels.Fonts;
using static Logging;

namespace ContentManager.UI.Forms.LiveData
{
    /// <summary>
    /// Derives from Label, so text drawing, AutoSize and TextAlign come from the base class.
    /// INotifyPropertyChanged is served by PropertyChanged and RaisePropertyChanged, and the
    /// ITrackable members sit in their own region near the end.
    /// </summary>
    public class FieldControl
      : Label,
        IResizeTogglable,
        ITrackable,
        IPlayerContextual,
        INotifyPropertyChanged
    {
        /// <summary>
        /// Decoded background image, owned by this control. It stays null until a download
        /// finishes, and it is disposed through DisposeBgImage when the URL is reassigned or the
        /// control is disposed.
        /// </summary>
        private System.Drawing.Image _bgImage;
        /// <summary>
        /// Decoded highlighted image. It stays null until a download finishes and is disposed
        /// through DisposeHighlightedImage whenever HighlightedImageUrl is reassigned.
        /// </summary>
        private System.Drawing.Image _highlightedImage;
        /// <summary>
        /// Decoded overlay image, drawn above the text in OnPaint. It is disposed through
        /// DisposeOverlayImage whenever OverlayImageUrl is reassigned.
        /// </summary>
        private System.Drawing.Image _overlayImage;
        /// <summary>
        /// Source of the player context, user settings and factories used below. It is null until
        /// UISettings is first assigned, so PlayerContext, the dialogs and image retrieval need it
        /// set beforehand.
        /// </summary>
        private ContentManager.UI.ViewModels.UISettings _uiSettings;

        /// <summary>
        /// Read-only access for subclasses to the current background image. It may be null while no
        /// image is loaded or a download is pending.
        /// </summary>
        protected System.Drawing.Image BgImage => _bgImage;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ZalvaTro.Download.Context.IPlayerContext PlayerContext => _uiSettings.Context;

        #region Settings

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ContentManager.UI.ViewModels.UISettings UISettings
        {
            get => _uiSettings;
            set
            {
                // Null assignments are ignored, so once set the settings can be swapped for
                // another object but never cleared.
                if (value != null)
                    _uiSettings = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDialogFactory DialogFactory { get; set; }

        /// <summary>
        /// These shortcuts read through _uiSettings on each access rather than caching, so they
        /// always reflect the current settings object.
        /// </summary>
        private IUserSettings UserSettings => _uiSettings.UserSettings;
        private IListBehaviorControlFactory ListBehaviorControlFactory => _uiSettings.ListBehaviorControlFactory;
        private IContentCreator ContentCreator => _uiSettings.ContentCreator;

        #endregion Settings

        #region Permissions

        /// <summary>
        /// ANDed into the visibility of the leading, text format variable, alignment, font, fore
        /// color and frame items in ContextMenuStrip1_Opening, so false hides all six regardless of
        /// their own flags.
        /// </summary>
        public bool CanShowTextFormatMenuItems { get; set; } = true;
        /// <summary>
        /// Only BeginEdit checks this flag; an edit already in progress can still be committed or
        /// cancelled after it turns false.
        /// </summary>
        public bool CanEdit { get; set; } = true;

        #region Resize Permissions

        /// <summary>
        /// Backing fields for CanResizeHorizontal and CanResizeVertical, read by the sizing hit
        /// tests and by OnMouseMove.
        /// </summary>
        private bool _canResizeHorizontal = true;
        private bool _canResizeVertical = true;

        #endregion Resize Permissions

        /// <summary>
        /// When true, OnMouseUp starts editing on a plain left click that neither resized the field
        /// nor ended a previous edit.
        /// </summary>
        public bool EditOnClick { get; set; } = true;

        #region Convert Text Permissions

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

        #endregion Convert Text Permissions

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

        /// <summary>
        /// Readonly list whose contents the TextConverters setter replaces in place, so a reference
        /// held by a subclass stays the same object.
        /// </summary>
        protected readonly System.Collections.Generic.List<TextConverter> _textConverters = new System.Collections.Generic.List<TextConverter>();

        #endregion Permissions

        #region Resizing

        /// <summary>
        /// Edge under the pointer as last computed by HitTest. It picks the cursor, decides which
        /// dimension OnMouseMove changes during a drag, and decides whether mouse events are passed
        /// on to the base Label.
        /// </summary>
        private ResizeBorder _currentBorder = ResizeBorder.None;
        /// <summary>
        /// Width in pixels of the grab strip along the right and bottom edges; MenuButtonBounds
        /// also uses it as the gap between the arrow and the right edge.
        /// </summary>
        protected int _sizingHandleSize = 5;

        #endregion Resizing

        /// <summary>
        /// Order matters here. The designer components must exist before InitializeAlignmentTags
        /// writes their Tags, and Editor is assigned last because its setter calls
        /// InitializeEditor, which adds the editor control to Controls.
        /// </summary>
        public FieldControl()
        {
            InitializeComponent();

            InitializeAlignmentTags();

            // The URL setters only start a download once IsHandleCreated is true, so URLs assigned
            // before the handle exists are fetched by this handler.
            HandleCreated += FieldControl_HandleCreated;

            // Stops the base class from tiling a background image; this control draws its own
            // images stretched in DrawBgImage.
            BackgroundImageLayout = ImageLayout.None;

            CanDelete = true;
            CanConvertText = true;
            // Image, interactivity and size behavior items start hidden and must be turned on by
            // the host; delete, conversion and pagination start visible.
            CanSetBackgroundImage = false;
            CanSetHighlightedImage = false;
            CanSetOverlayImage = false;
            CanSetInteractivity = false;
            CanSetRowInteractivity = false;
            CanSetSizeBehavior = false;
            CanSetPagination = true;

            // Label is normally not selectable. Enabling selection together with TabStop lets the
            // field take focus, so OnLeave can commit an edit when focus moves elsewhere.
            SetStyle(ControlStyles.Selectable, true);
            SetStyle(ControlStyles.ContainerControl, true);
            // Double buffering keeps the frequent Invalidate calls during hover and resizing from
            // flickering.
            DoubleBuffered = true;
            TabStop = true;
            // Default in-place editor; a different IFieldEditor can be assigned later as long as
            // no edit is in progress.
            Editor = new TextBoxFieldEditor();
        }

        /// <summary>
        /// Each item's Tag holds the ContentAlignment it stands for. The row items Top, Middle and
        /// Bottom carry the center value of their row, which is exactly what
        /// VerticalAlignmentFromHorizontal returns, so UpdateAlignmentMenuItems can compare Tags
        /// directly.
        /// </summary>
        private void InitializeAlignmentTags()
        {
            alignTopToolStripMenuItem.Tag         = ContentAlignment.TopCenter;
            alignTopLeftToolStripMenuItem.Tag     = ContentAlignment.TopLeft;
            alignTopCenterToolStripMenuItem.Tag   = ContentAlignment.TopCenter;
            alignTopRightToolStripMenuItem.Tag    = ContentAlignment.TopRight;
            alignMiddleToolStripMenuItem.Tag      = ContentAlignment.MiddleCenter;
            alignMiddleLeftToolStripMenuItem.Tag  = ContentAlignment.MiddleLeft;
            alignMiddleCenterToolStripMenuItem.Tag= ContentAlignment.MiddleCenter;
            alignMiddleRightToolStripMenuItem.Tag = ContentAlignment.MiddleRight;
            alignBottomToolStripMenuItem.Tag      = ContentAlignment.BottomCenter;
            alignBottomLeftToolStripMenuItem.Tag  = ContentAlignment.BottomLeft;
            alignBottomCenterToolStripMenuItem.Tag= ContentAlignment.BottomCenter;
            alignBottomRightToolStripMenuItem.Tag = ContentAlignment.BottomRight;
        }

        /// <summary>
        /// Disables the four corner choices, leaving top center, bottom center and the whole middle
        /// row. Nothing in this class enables them again.
        /// </summary>
        public void RestrictAlignment()
        {
            alignTopLeftToolStripMenuItem.Enabled    = false;
            alignTopRightToolStripMenuItem.Enabled   = false;
            alignBottomLeftToolStripMenuItem.Enabled = false;
            alignBottomRightToolStripMenuItem.Enabled= false;
        }

        /// <summary>
        /// When false, the right edge is not a grab zone and OnMouseMove never changes Width.
        /// </summary>
        public bool CanResizeHorizontal
        {
            get => _canResizeHorizontal;
            set => _canResizeHorizontal = value;
        }

        /// <summary>
        /// When false, the bottom edge is not a grab zone and OnMouseMove never changes Height.
        /// </summary>
        public bool CanResizeVertical
        {
            get => _canResizeVertical;
            set => _canResizeVertical = value;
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
        /// Cached answer from the last QueryRowInteractivity round; false until the host enables
        /// it.
        /// </summary>
        protected bool _isRowInteractivityEnabled;
        /// <summary>
        /// True until IsRowInteractivityEnabled is first read. This class never resets it, so the
        /// host is asked only once unless a subclass sets it back.
        /// </summary>
        protected bool _checkRowInteractivityEnable = true;
        /// <summary>
        /// Asks the host lazily through QueryRowInteractivity. The event args start with Cancel set
        /// to true, so row interactivity stays disabled unless a handler sets Cancel to false. If
        /// CanSetRowInteractivity is false at the first read, the answer stays false and is not
        /// asked again.
        /// </summary>
        public bool IsRowInteractivityEnabled
        {
            get
            {
                if (_checkRowInteractivityEnable)
                {
                    if (CanSetRowInteractivity)
                    {
                        var ea = new CancelEventArgs(true);
                        OnQueryRowInteractivity(ea);
                        // Keeps the menu item's Enabled state in step with the cached answer.
                        rowInteractivityToolStripMenuItem.Enabled = !ea.Cancel;
                        _isRowInteractivityEnabled = !ea.Cancel;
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

        #region Size Behavior Properties

        /// <summary> Gets/sets the available size behaviors for this control. </summary>
        public System.Collections.Generic.IEnumerable<TextSizeBehavior> AvailableSizeBehaviors
        {
            // Reads the values back from the Tags of the current drop-down items, so it returns
            // exactly what the setter added, in the same order.
            get => SizeBehaviorMenuItems.Select(menuItem => (TextSizeBehavior)menuItem.Tag);
            // Rebuilds the submenu. It clears the old items and adds one item per value, with the
            // value in Tag and the display text from TextSizeBehaviorConverter. An empty sequence
            // leaves the submenu empty, and duplicate values give duplicate items.
            set
            {
                sizeBehaviorToolStripMenuItem.DropDownItems.Clear();
                foreach (var tsb in value)
                {
                    var item = new ToolStripMenuItem
                    {
                        Name = "sizeBehaviorMenuItem" + tsb,
                        Size = new System.Drawing.Size(109, 22),
                        Tag = tsb,
                        Text = ContentManager.UI.ViewModels.LiveData.TextSizeBehaviorConverter.DisplayValue(tsb)
                    };
                    item.Click += SizeBehaviorMenuItem_Click;
                    sizeBehaviorToolStripMenuItem.DropDownItems.Add(item);
                }
                // Checks the item that matches the current SizeBehavior in the freshly built list.
                UpdateSizeBehaviorMenuItems();
            }
        }

        /// <summary>
        /// Checks only the item whose Tag equals SizeBehavior; if no item matches, every item ends
        /// up unchecked. It runs after the list is rebuilt and after every SizeBehavior change.
        /// </summary>
        private void UpdateSizeBehaviorMenuItems()
        {
            var current = this.SizeBehavior;
            foreach (var menuItem in SizeBehaviorMenuItems)
            {
                var sizeBehavior = (TextSizeBehavior)menuItem.Tag;
                menuItem.Checked = current == sizeBehavior;
            }
        }

        private System.Collections.Generic.IEnumerable<ToolStripMenuItem> SizeBehaviorMenuItems
        {
            // Cast assumes every drop-down item is a ToolStripMenuItem; a separator added there
            // would throw InvalidCastException when enumerated.
            get => sizeBehaviorToolStripMenuItem.DropDownItems.Cast<ToolStripMenuItem>();
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanSetSizeBehavior { get; set; }

        #endregion Size Behavior Properties

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool FieldSizeEqualsBackgroundImageSize { get; set; }

        #region IFieldEditor

        /// <summary>
        /// Current in-place editor; its control is a hidden child of this label until ShowEditor
        /// runs.
        /// </summary>
        protected IFieldEditor _editor;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IFieldEditor Editor
        {
            get => _editor;
            set
            {
                // The editor is not replaced while an edit is in progress, when given null, or
                // when given the same instance. The previous editor's control is removed and
                // disposed before the new editor is wired up.
                if (!IsEditing && value != null && value != _editor)
                {
                    if (_editor != null)
                    {
                        Controls.Remove(_editor.Control);
                        _editor.Control.Dispose();
                    }

                    _editor = value;
                    InitializeEditor();
                }
            }
        }

        #endregion IFieldEditor

        /// <summary>
        /// Turns off the listed flags in one chained assignment. Items governed by flags not in the
        /// chain, such as font, color, frame, alignment, leading and size behavior, keep their own
        /// settings.
        /// </summary>
        public void ShowOnlyTextFormatMenuItems()
        {
            CanConvertText         =
                  CanDelete        =
                  CanSetInteractivity=
                  CanSetRowInteractivity=
                  CanSetPagination =
                  CanSetBackgroundImage=
                  CanSetHighlightedImage=
                  CanBringToFrontAndSendToBack=
                  CanCopy          =
                  CanCopyFormat    =
                  CanSetTextFormatVariable=false;
        }

        /// <summary>
        /// Repaints just the arrow area when the pointer enters or leaves, because OnPaint draws
        /// the arrow only while the pointer is inside.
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
        /// Losing focus commits any edit in progress. EditCommit is raised even when nothing was
        /// being edited, because OnEditCommit is called unconditionally.
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            CommitEdit();
            OnEditCommit(EventArgs.Empty);
            base.OnLeave(e);
        }

        #region Editing
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsEditing => _isEditing;

        /// <summary>
        /// Set only by BeginEdit and cleared by CommitEdit and CancelEdit; OnPaint and
        /// OnTextChanged branch on it.
        /// </summary>
        protected bool _isEditing;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual System.Collections.Generic.IEnumerable<TextConverter> TextConverters
        {
            get => _textConverters;
            // Replaces the contents, not the list object. A null value makes AddRange throw
            // ArgumentNullException after the list has already been cleared.
            set  {  _textConverters.Clear(); _textConverters.AddRange(value);  }
        }

        /// <summary>
        /// Subscribes to the editor's commit and cancel notifications and adds its control as a
        /// hidden child, so it can later be shown over this label.
        /// </summary>
        protected virtual void InitializeEditor()
        {
            Editor.EditCancel += Editor_EditCancel;
            Editor.EditCommit += Editor_EditCommit;
            Editor.Control.Hide();
            Controls.Add(Editor.Control);
        }

        /// <summary>
        /// Runs when the editor reports that the user finished. The value is copied into Text and
        /// the editor hidden before listeners hear of it.
        /// </summary>
        protected virtual void Editor_EditCommit(object sender, EventArgs e)
        {
            CommitEdit();
            OnEditCommit(EventArgs.Empty);
        }

        /// <summary>
        /// The editor's own cancel leaves Text unchanged, hides the editor and then raises
        /// EditCancel.
        /// </summary>
        protected virtual void Editor_EditCancel(object sender, EventArgs e)
        {
            CancelEdit();
            OnEditCancel(EventArgs.Empty);
        }

        /// <summary>
        /// Loads the current Text and a freshly built TextFormat so the editor matches this field's
        /// font, color and alignment, then raises it above other children and gives it focus.
        /// </summary>
        protected virtual void ShowEditor()
        {
            if (Editor != null)
            {
                Editor.Value = Text;
                Editor.SetTextFormat(CreateTextFormat(), PlayerContext);
                Editor.Show();
                Editor.Control.BringToFront();
                Editor.Control.Focus();
            }
        }

        protected virtual void HideEditor()
        {
            if (Editor != null)
            {
                Editor.Hide();
            }
        }

        /// <summary>
        /// Does nothing when already editing, when there is no editor, or when CanEdit is false.
        /// The flag is set first so that the Invalidate that follows makes OnPaint skip the text
        /// hidden under the editor.
        /// </summary>
        public virtual void BeginEdit()
        {
            if (!IsEditing && Editor != null && CanEdit)
            {
                _isEditing = true;
                ShowEditor();
                Invalidate();
                OnEditBegin(EventArgs.Empty);
            }
        }

        /// <summary>
        /// The flag is cleared before Text is assigned, so OnTextChanged does not push the value
        /// straight back into the editor. Callers raise EditCommit themselves.
        /// </summary>
        public virtual void CommitEdit()
        {
            if (IsEditing)
            {
                _isEditing = false;
                Text = Editor.Value;
                HideEditor();
            }
        }

        /// <summary>
        /// Discards the editor's value; Text keeps what it had before BeginEdit.
        /// </summary>
        public virtual void CancelEdit()
        {
            if (IsEditing)
            {
                _isEditing = false;
                HideEditor();
            }
        }

        #endregion Editing

        #region Frame

        private EventListLabelFrame _frame;
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public EventListLabelFrame Frame
        {
            get => _frame;
            set
            {
                // Stores a clone, so later changes to the caller's object do not affect this
                // field; the getter returns the stored instance itself. Null makes
                // OnPaintBackground draw a dotted border instead of a frame.
                _frame = value != null ? (EventListLabelFrame)value.Clone() : null;
                Invalidate();
            }
        }

        #endregion Frame

        #region Pagination

        /// <summary>
        /// Stored by reference with no repaint and no change notification; only the pagination
        /// dialog and the host read it.
        /// </summary>
        private FreeFormItemPagination _pagination;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FreeFormItemPagination Pagination
        {
            get => _pagination;
            set => _pagination = value;
        }

        #endregion Pagination

        #region Properties

        public const string LabelPropertyName = "Label";
        private string _label;
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Label
        {
            get => _label;
            set
            {
                // Blank input becomes null and anything else is trimmed, so "  Price " is stored
                // as "Price". The event fires only when the normalized value differs.
                value = string.IsNullOrWhiteSpace(value) ? null : value.Trim();
                if (_label != value)
                {
                    _label = value;
                    RaisePropertyChanged(LabelPropertyName);
                }
            }
        }

        public const string SizeBehaviorPropertyName = "SizeBehavior";

        /// <summary> Backing field for SizeBehavior. </summary>
        private TextSizeBehavior _sizeBehavior;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TextSizeBehavior SizeBehavior
        {
            get => _sizeBehavior;
            set
            {
                // Notifies only on a real change, after refreshing the checked item in the size
                // behavior submenu.
                if (_sizeBehavior != value)
                {
                    _sizeBehavior = value;
                    UpdateSizeBehaviorMenuItems();
                    RaisePropertyChanged(SizeBehaviorPropertyName);
                }
            }
        }

        /// <summary>
        /// WPF-style font description carried into and out of TextFormat, defaulting to Arial at 9
        /// points. Label.Font is a GDI font derived from these fields through SetGdiFont.
        /// </summary>
        private string _familyName = "Arial";
        private double _fontSizeInPoints = 9d;
        private string _wpfStretch;
        private string _wpfStyle;
        private string _wpfWeight;
        private string _wpfDecorations;
        /// <summary>
        /// Style of the last GDI font applied through SetGdiFont; CreateTextFormat converts it to
        /// the base style it passes on.
        /// </summary>
        private System.Drawing.FontStyle _gdiFontStyle;

        /// <summary>
        /// Builds a new TextFormat from the private font fields and the Label's ForeColor and
        /// TextAlign. The alignment cast between the two ContentAlignment enums maps by numeric
        /// value. Frame is passed as the stored instance while the effect is cloned, and Leading is
        /// copied only when one is set.
        /// </summary>
        public TextFormat CreateTextFormat()
        {
            var tf = new TextFormat(FontUtil.CleanFamilyName(_familyName), (float)_fontSizeInPoints, ZalvaTro.UtilWpf.ViewModels.Fonts.TextFormatUtil.ConvertFromSystemStyleToBaseStyle(_gdiFontStyle), ForeColor, (ZalvaTro.Base.ContentAlignment)TextAlign)
            {
                Frame = Frame,
                HasLeading = Leading.HasValue,
                SizeBehavior = SizeBehavior,
                VariableName = TextFormatVariableName,
                WpfStretch = _wpfStretch,
                WpfStyle = _wpfStyle,
                WpfWeight = _wpfWeight,
                WpfDecorations = _wpfDecorations,
                Effect = (EffectData)EffectData?.Clone()
            };
            if (Leading.HasValue)
                tf.Leading = Leading.Value;
            return tf;
        }

        public void SetTextFormat(TextFormat value)
        {
            if (value != null)
            {
                // The WPF fields are filled first, then Label properties, which raise their own
                // change notifications.
                _familyName = value.FamilyName;
                _fontSizeInPoints = value.SizeInPoints;
                _wpfStretch = value.WpfStretch;
                _wpfStyle = value.WpfStyle;
                _wpfWeight = value.WpfWeight;
                _wpfDecorations = value.WpfDecorations;
                ForeColor = value.ForeColor;
                // The Frame setter stores its own clone, so the TextFormat's frame is not shared
                // with this control.
                Frame = value.Frame;
                // When HasLeading is false the stored leading value is ignored and Leading becomes
                // null, meaning default leading.
                Leading = value.HasLeading ? value.Leading : (double?)null;
                SizeBehavior = value.SizeBehavior;
                TextAlign = (System.Drawing.ContentAlignment)value.Alignment;
                TextFormatVariableName = value.VariableName;
                // The GDI font is rebuilt from the whole format, which also refreshes
                // _gdiFontStyle.
                SetGdiFont(UiUtil.FontFromTextFormat(value));
                UpdateAlignmentMenuItems();
                EffectData = (EffectData)value.Effect?.Clone();
                // Raised by hand, because EffectData is a plain auto-property that notifies
                // nobody.
                RaisePropertyChanged(EffectPropertyName);
            }
        }

        /// <summary>
        /// Snapshot of the WPF font fields only, with no color, alignment or effect. The setter
        /// copies them back and rebuilds the GDI font through ToGdiFont; null is ignored.
        /// </summary>
        internal ContentManager.UI.ViewModels.PropertyPanel.FontInfo FontInfo
        {
            get
            {
                return new ContentManager.UI.ViewModels.PropertyPanel.FontInfo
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

        public const string EffectPropertyName = "Effect";
        /// <summary>
        /// Plain auto-property with no notification; SetTextFormat raises EffectPropertyName itself
        /// and CreateTextFormat clones the value.
        /// </summary>
        public EffectData EffectData { get; set; }
        #endregion Properties

        #region Resizing Methods
        /// <summary> True if the given y coordinate (e.Y) is on our bottom sizing handle. </summary>
        protected virtual bool IsVerticalSizingCoordinate(int y)
        {
            // With a 40-pixel-high client area and a 5-pixel handle, y values from 35 to 40
            // qualify (40 - 35 = 5). Points below the bottom edge also qualify, because the
            // difference goes negative.
            return ClientRectangle.Bottom - y <= _sizingHandleSize && CanResizeVertical;
        }

        /// <summary> True if the given x coordinate (e.X) is on our right sizing handle. </summary>
        protected virtual bool IsHorizontalSizingCoordinate(int x)
        {
            // Same test against the right edge; for example x at or past 95 in a 100-pixel-wide
            // field.
            return ClientRectangle.Right - x <= _sizingHandleSize && CanResizeHorizontal;
        }

        /// <summary>
        /// Loads the arrow resource on first use and caches it in _rightArrowImage. Subclasses may
        /// override it to show another image.
        /// </summary>
        protected virtual System.Drawing.Image MenuButtonImage => _rightArrowImage ?? (_rightArrowImage = Resources.RightArrow);
        protected virtual Rectangle MenuButtonBounds
        {
            get
            {
                // Right-aligned next to the sizing strip and one pixel from the top. For a
                // 100-pixel-wide field and an image 16 pixels wide, left = 100 - 5 - 16 = 79. It
                // is clamped to 0 when the field is narrower than the image plus the strip.
                int left = ClientRectangle.Right - _sizingHandleSize - MenuButtonImage.Width;
                if (left < 0)
                    left = 0;
                return new Rectangle(new Point(left, 1), MenuButtonImage.Size);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool IsResizing => _mouseDownLocation != Point.Empty;
        private Point _mouseDownLocation;
        /// <summary>
        /// Bounds captured when the drag starts. The new size is the start size plus the pointer
        /// offset, so repeated moves do not accumulate rounding.
        /// </summary>
        private Rectangle _mouseDownBounds;
        #endregion Resizing Methods

        #region Right Arrow
        private System.Drawing.Image _rightArrowImage;
        /// <summary>
        /// Set when a mouse-down ended an edit, so the matching mouse-up does not immediately start
        /// another.
        /// </summary>
        protected bool _mouseDownCommittedEdit;
        #endregion

        #region Resize
        /// <summary>
        /// Bottom is tested first, so the bottom-right corner counts as Bottom and resizes height
        /// only.
        /// </summary>
        protected virtual void HitTest(Point location)
        {
            if (IsVerticalSizingCoordinate(location.Y))
                _currentBorder = ResizeBorder.Bottom;
            else if (IsHorizontalSizingCoordinate(location.X))
                _currentBorder = ResizeBorder.Right;
            else
                _currentBorder = ResizeBorder.None;
        }

        /// <summary>
        /// Sets Cursor.Current, which only lasts until the next pointer message, so the cursor is
        /// recomputed on every move.
        /// </summary>
        protected virtual void CheckCursor()
        {
            Cursor cursor;
        switch(_currentBorder)
            {
                case ResizeBorder.Bottom: cursor = Cursors.SizeNS; break;
                case ResizeBorder.Right: cursor = Cursors.SizeWE; break;
                default: cursor = Cursors.Default; break;
            }
            Cursor.Current = cursor;
        }

        /// <summary>
        /// During a drag only the recorded border's dimension changes. For example, pressing at x =
        /// 98 on a 100-pixel-wide field and moving to x = 130 gives Width = 100 + 32 = 132. Without
        /// a drag it updates the hit test and cursor and forwards the move to the base class only
        /// away from the edges.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && IsResizing)
            {
                if (_currentBorder == ResizeBorder.Right && CanResizeHorizontal)
                {
                    int delta = e.X - _mouseDownLocation.X;
                    if (delta != 0)
                    {
                        Width = _mouseDownBounds.Width + delta;
                    }
                }
                else if (_currentBorder == ResizeBorder.Bottom && CanResizeVertical)
                {
                    int delta = e.Y - _mouseDownLocation.Y;
                    if (delta != 0)
                    {
                        Height = _mouseDownBounds.Height + delta;
                    }
                }
            }
            else
            {
                HitTest(e.Location);
                CheckCursor();
                if (_currentBorder == ResizeBorder.None)
                    base.OnMouseMove(e);
            }
        }

        /// <summary>
        /// Location is in client coordinates of this control.
        /// </summary>
        protected virtual void ShowMenu(Point location)
        {
            if (IsEditing)
            {
                CommitEdit(); // Hide the edit control before it gets in the way.
            }
            contextMenuStrip1.Show(this, location);
        }

        /// <summary>
        /// While editing, any button only commits the edit. Otherwise a left press on the arrow
        /// opens the menu, a left press on a grab zone starts a drag, and a right press opens the
        /// menu at the pointer. The base class sees the press only when no menu was opened and the
        /// pointer is away from the edges.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            var baseOk = true;
            if (IsEditing)
            {
                CommitEdit();
                _mouseDownCommittedEdit = true;
            }
            else if (e.Button == MouseButtons.Left)
            {
                if (MenuButtonBounds.Contains(e.Location))
                {
                    // Anchors the menu at the inner edge of the sizing strip along the top, right
                    // beside the arrow.
                    var pt = new Point(ClientRectangle.Right - _sizingHandleSize, ClientRectangle.Top);
                    ShowMenu(pt);
                    baseOk = false;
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
                baseOk = false;
            }
            HitTest(e.Location);
            CheckCursor();
            if (_currentBorder == ResizeBorder.None & baseOk)
                base.OnMouseDown(e);
        }

        /// <summary>
        /// Ignores other buttons and releases over the arrow. It ends any drag, then begins editing
        /// on a plain click if EditOnClick allows it. The committed-edit flag is reset on every
        /// left release that gets this far.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (!MenuButtonBounds.Contains(e.Location) && e.Button == MouseButtons.Left)
            {
                var didResizing = IsResizing;
                _mouseDownLocation = Point.Empty;
                HitTest(e.Location);
                CheckCursor();
                if (!didResizing && !IsEditing && EditOnClick && !_mouseDownCommittedEdit)
                    BeginEdit();
                _mouseDownCommittedEdit = false;
                if (_currentBorder == ResizeBorder.None)
                    base.OnMouseUp(e);
            }
        }
        #endregion Resize

        /// <summary>
        /// The async void handler awaits a method that catches its own exceptions, so none escape
        /// to the message loop.
        /// </summary>
        private async void FontToolStripMenuItem_Click(object sender, EventArgs e)
        {
            await ShowWpfFontDialog();
        }

        /// <summary>
        /// Shows the modern WPF Font dialog and took ownership of the return values.
        /// </summary>
        private async System.Threading.Tasks.Task ShowWpfFontDialog()
        {
            // Passes the current format and effect to the dialog; a null result means the user
            // cancelled. Errors are logged and the field is left unchanged.
            try
            {
                var result = await DialogFactory.ShowFontDialog(this, PlayerContext, CreateTextFormat(), EffectData);
                if (result != null)
                {
                    _familyName     = result.SelectedFontFamilyString;
                    _fontSizeInPoints    = result.SelectedFontSize;
                    _wpfStretch     = result.SelectedFontStretchString;
                    _wpfStyle       = result.SelectedFontStyleString;
                    _wpfWeight      = result.SelectedFontWeightString;
                    _wpfDecorations = result.SelectedTextDecorationsString;
                    EffectData      = result.EffectData;
                    // CreateTextFormat runs after the fields are updated, so the GDI font is
                    // derived from the newly chosen family, size and WPF strings.
                    SetGdiFont(UiUtil.FontFromTextFormat(CreateTextFormat()));
                }
            }
            catch (Exception exc)
            {
                Logger.Error("Unexpected exception showing Font Dialog.", exc);
            }
        }

        /// <summary>
        /// Sets the .NET Font from a GDI+ font object. Keeps the GDI+ font style as well which
        /// sadly, can differ unexpectedly from the WPF font settings.
        /// </summary>
        private void SetGdiFont(System.Drawing.Font font)
        {
            // Font is assigned before its Style is read, so a null font throws after Font has
            // already been changed.
            Font = font;
            _gdiFontStyle = font.Style;
        }

        /// <summary>
        /// A null result means cancel. The property setter trims the input and turns blank input
        /// into null, so entering only spaces clears the variable.
        /// </summary>
        private void TextFormatVariableMenuItem_Click(object sender, EventArgs e)
        {
            var textBox = new TextBox {
                MaxLength = 50 // Max text format variable length.
            };
            var result = InputBox.Query("Text Format Variable Name",  "Enter text format variable name:",  TextFormatVariableName, true, textBox);
            if (result != null)
            {
                TextFormatVariableName = result;
            }
        }

        private void LeadingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The prompt is prefilled with the current value, and input is limited to four
            // characters, for example "12.5". Blank input resets to the default, and text that
            // does not parse shows an error and keeps the old value. Parsing uses the current
            // culture's number format.
            var leadingString = InputBox.Query(
                            LeadingPropertyName,
                            "Enter leading (leave blank for default):",
                            Leading == null ? string.Empty : Leading.ToString(),
                            true,
                            new System.Windows.Forms.TextBox {
                                MaxLength = 4
                            });
            if (leadingString != null)
            {
                if (string.IsNullOrWhiteSpace(leadingString))
                {
                    Leading = null;
                }
                else
                {
                    double leading;
                    if (double.TryParse(leadingString, out leading))
                    {
                        Leading = leading;
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Invalid leading value.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// The dialog receives the current object, and its result is stored back only when the user
        /// confirms with OK.
        /// </summary>
        private void PaginationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var dlg = new PaginationPropertiesDialog();
            dlg.Pagination = Pagination;
            using (dlg)
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    Pagination = dlg.Pagination;
                }
            }
        }

        private void ForeColorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A null result means cancel. Setting ForeColor raises ForeColorPropertyName through
            // OnForeColorChanged.
            var color = DialogFactory.ShowColorDialog(this, ForeColor, UserSettings, "Text Color");
            if (color != null)
            {
                ForeColor = color.Value;
            }
        }

        private void FrameToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // FrameDialog is modal. Doesn't need the Show's event-based stuff.
            var dlg = new FieldFrameDialog(DialogFactory, UserSettings);
            // The dialog receives the stored frame itself; on OK the Frame setter keeps a clone of
            // whatever the dialog returns.
            dlg.Frame = Frame;
            using (dlg)
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    Frame = dlg.Frame;
                }
            }
        }

        /// <summary>
        /// The converter list is replaced only on OK, through the TextConverters setter, which
        /// copies the dialog's items into the owned list.
        /// </summary>
        protected virtual void ConversionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // TextConverterDialog is modal. Doesn't need the Show's event-based stuff.
            var dlg = new TextConverterDialog();
            dlg.Converters = TextConverters;
            using (dlg)
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    TextConverters = dlg.Converters;
                }
            }
        }

        /// <summary>
        /// Format and field copy or paste is left to the host; these handlers only raise the
        /// matching events.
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

        #region Background Image
        /// <summary>
        /// The field is nulled before Dispose, so a paint that runs in between never draws a
        /// disposed image.
        /// </summary>
        private void DisposeBgImage()
        {
            if (_bgImage != null)
            {
                var old = _bgImage;
                _bgImage = null;
                old.Dispose();
            }
        }

        private DynamicUrl _backgroundImageUrl;
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DynamicUrl BackgroundImageUrl
        {
            get => _backgroundImageUrl;
            // Drops the old image and repaints at once, then stores the URL. It starts the fetch
            // only when a handle exists; otherwise FieldControl_HandleCreated starts it. Assigning
            // the same URL again downloads the image again.
            set
            {
                DisposeBgImage();
                Invalidate();
                _backgroundImageUrl = value;
                if (IsHandleCreated)
                    RetrieveBackgroundImageAsync();
            }
        }

        /// <summary>
        /// Skips null or empty URLs, and file URLs that do not resolve to an existing local file.
        /// Otherwise it downloads through DynamicUrlDownloader with the shared download service,
        /// decodes the stream and hands the image to the UI thread. The attempt is abandoned if the
        /// control was disposed meanwhile or no result came back, and failures are logged as
        /// warnings.
        /// </summary>
        private async System.Threading.Tasks.Task RetrieveBackgroundImageAsync()
        {
            var retrieve = !DynamicUrl.IsNullOrEmpty(BackgroundImageUrl);
            if (retrieve && DynamicUrlUtil.IsFile(BackgroundImageUrl, PlayerContext))
            {
                var file = DynamicUrlUtil.FindFile(BackgroundImageUrl, PlayerContext);
                retrieve = !string.IsNullOrEmpty(file) && File.Exists(file);
            }
            if (retrieve)
            {
                try
                {
                    using (var dud = new DynamicUrlDownloader(DynamicUrlUtil.GetResolved(BackgroundImageUrl, PlayerContext), PlayerContext, Signage.Settings.DownloadService))
                    {
                        var result = await dud.ExecuteAsync();
                        if (IsDisposed || Disposing || result == null)
                            return;
                        var image = UiUtil.ImageFromStream(result.Stream);
                        // The await may resume off the UI thread, so the image is posted with
                        // BeginInvoke instead of touching control state directly.
                        if (InvokeRequired)
                            BeginInvoke(new Action<Image>(HandleBackgroundImageRetrieved), image);
                        else
                            HandleBackgroundImageRetrieved(image);
                    }
                }
                catch (Exception xc)
                {
                    Logger.Warn("Expected error downloading background image.", xc);
                }
            }
        }

        /// <summary>
        /// If the control was disposed before the image arrived, the image is disposed and dropped.
        /// Otherwise AutoSize is turned off so text no longer sizes the field, and the client area
        /// is set to the image size when a one-shot resize was requested or
        /// FieldSizeEqualsBackgroundImageSize is true.
        /// </summary>
        private void HandleBackgroundImageRetrieved(Image image)
        {
            if (IsDisposed || Disposing)
            {
                image?.Dispose();
                return;
            }
            _bgImage = image;
            AutoSize = false;
            if (_resizeWhenBackgroundImageRetrieved || FieldSizeEqualsBackgroundImageSize)
            {
                _resizeWhenBackgroundImageRetrieved = false;
                if (_bgImage != null)
                    ClientSize = _bgImage.Size;
            }
            Invalidate();
        }

        /// <summary>
        /// One-shot request set by the menu and cleared by the first image that arrives afterward.
        /// </summary>
        private bool _resizeWhenBackgroundImageRetrieved;

        private void BackgroundImageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var url = ShowUrlBrowseDialog(BackgroundImageUrl, "Select Background Image");
            if (url != null)
            {
                // Only a first background, chosen while no URL was set, resizes the field, and
                // only if the subclass allows it; replacing an existing background keeps the
                // current size.
                _resizeWhenBackgroundImageRetrieved = BackgroundImageUrl == null && ResizeWhenBackgroundImageRetrieved;
                BackgroundImageUrl = url;
            }
        }
        /// <summary>
        /// Subclasses return false to keep the field's size when a first background image is
        /// chosen.
        /// </summary>
        protected virtual bool ResizeWhenBackgroundImageRetrieved => true;

        protected virtual void ClearBackgroundImageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The setter disposes the current image, and an empty URL skips any download.
            BackgroundImageUrl = null;
        }
        #endregion Background Image

        #region Highlighted Image
        /// <summary>
        /// Nulls the field before disposing, as DisposeBgImage does.
        /// </summary>
        private void DisposeHighlightedImage()
        {
            if (_highlightedImage != null)
            {
                var old = _highlightedImage;
                _highlightedImage = null;
                old.Dispose();
            }
        }

        private DynamicUrl _highlightedImageUrl;
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DynamicUrl HighlightedImageUrl
        {
            get => _highlightedImageUrl;
            set
            {
                // Same sequence as BackgroundImageUrl: drop the image, repaint, store the URL, and
                // fetch only once a handle exists.
                DisposeHighlightedImage();
                Invalidate();
                _highlightedImageUrl = value;
                if (IsHandleCreated)
                    RetrieveHighlightedImageAsync();
            }
        }

        /// <summary>
        /// Same checks as RetrieveBackgroundImageAsync: empty URLs and missing local files are
        /// skipped, and download failures are logged as warnings.
        /// </summary>
        private async System.Threading.Tasks.Task RetrieveHighlightedImageAsync()
        {
            var retrieve = !DynamicUrl.IsNullOrEmpty(HighlightedImageUrl);
            if (retrieve && DynamicUrlUtil.IsFile(HighlightedImageUrl, PlayerContext))
            {
                var file = DynamicUrlUtil.FindFile(HighlightedImageUrl, PlayerContext);
                retrieve = !string.IsNullOrEmpty(file) && File.Exists(file);
            }
            if (retrieve)
            {
                try
                {
                    using (var dud = new DynamicUrlDownloader(DynamicUrlUtil.GetResolved(HighlightedImageUrl, PlayerContext), PlayerContext, Signage.Settings.DownloadService))
                    {
                        var result = await dud.ExecuteAsync();
                        var image = UiUtil.ImageFromStream(result.Stream);
                        if (InvokeRequired)
                            BeginInvoke(new Action<Image>(HandleHighlightedImageRetrieved), image);
                        else
                            HandleHighlightedImageRetrieved(image);
                    }
                }
                catch (Exception xc)
                {
                    Logger.Warn("Expected error downloading highlighted image.", xc);
                }
            }
        }

        private void HandleHighlightedImageRetrieved(Image image)
        {
            // The image is stored only while the control is alive; a repaint is requested either
            // way.
            if (!IsDisposed && !Disposing)
                _highlightedImage = image;
            Invalidate();
        }

        protected virtual void HighlightedImageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var url = ShowUrlBrowseDialog(HighlightedImageUrl, "Select Highlighted Image");
            if (url != null)
                HighlightedImageUrl = url;
        }

        protected virtual void ClearHighlightedImageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            HighlightedImageUrl = null;
        }
        #endregion Highlighted Image

        #region Overlay Image
        private void DisposeOverlayImage()
        {
            if (_overlayImage != null)
            {
                var old = _overlayImage;
                _overlayImage = null;
                old.Dispose();
            }
        }

        private DynamicUrl _overlayImageUrl;
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DynamicUrl OverlayImageUrl
        {
            get => _overlayImageUrl;
            set
            {
                // Same sequence as BackgroundImageUrl, applied to the overlay drawn above the
                // text.
                DisposeOverlayImage();
                Invalidate();
                _overlayImageUrl = value;
                if (IsHandleCreated)
                    RetrieveOverlayImageAsync();
            }
        }

        /// <summary>
        /// Same checks and error handling as the other image retrievals, with the result marshalled
        /// to HandleOverlayImageRetrieved.
        /// </summary>
        private async System.Threading.Tasks.Task RetrieveOverlayImageAsync()
        {
            var retrieve = !DynamicUrl.IsNullOrEmpty(OverlayImageUrl);
            if (retrieve && DynamicUrlUtil.IsFile(OverlayImageUrl, PlayerContext))
            {
                var file = DynamicUrlUtil.FindFile(OverlayImageUrl, PlayerContext);
                retrieve = !string.IsNullOrEmpty(file) && File.Exists(file);
            }
            if (retrieve)
            {
                try
                {
                    using (var dud = new DynamicUrlDownloader(DynamicUrlUtil.GetResolved(OverlayImageUrl, PlayerContext), PlayerContext, Signage.Settings.DownloadService))
                    {
                        var result = await dud.ExecuteAsync();
                        var image = UiUtil.ImageFromStream(result.Stream);
                        if (InvokeRequired)
                            BeginInvoke(new Action<Image>(HandleOverlayImageRetrieved), image);
                        else
                            HandleOverlayImageRetrieved(image);
                    }
                }
                catch (Exception xc)
                {
                    Logger.Warn("Expected error downloading overlay image.", xc);
                }
            }
        }

        private void HandleOverlayImageRetrieved(Image image)
        {
            // The image is stored only while the control is alive; the repaint makes OnPaint draw
            // it above the text.
            if (!IsDisposed && !Disposing)
                _overlayImage = image;
            Invalidate();
        }

        protected virtual void OverlayImageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var url = ShowUrlBrowseDialog(OverlayImageUrl, "Select Overlay Image");
            if (url != null)
                OverlayImageUrl = url;
        }

        protected virtual void ClearOverlayImageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OverlayImageUrl = null;
        }
        #endregion Overlay Image

        #region GetUrl
        /// <summary>
        /// Limits the browser to image content and image file extensions and preselects the current
        /// URL. It returns the chosen URL only when the dialog answers true; null and false both
        /// give null.
        /// </summary>
        protected DynamicUrl ShowUrlBrowseDialog(DynamicUrl dynamicUrl, string caption)
        {
            DynamicUrl result = null;
            var allowedTypes = new System.Collections.Generic.List<Type>{ typeof(ImageContent) };
            var vm = new ContentManager.UI.ViewModels.DynamicUrls.UrlBrowseViewModel(PlayerContext, allowedTypes, UserSettings.ZalvatroCloudServerUrl, ContentCreator);
            vm.SetDynamicUrl(dynamicUrl);
            vm.DialogCaption = caption;
            vm.ValidExtensions = ContentDescriptor.ValidFileExtensions(typeof(ImageContent));
            bool? ok = DialogFactory.ShowUrlBrowseDialog(vm, UserSettings, this);
            if (ok.HasValue && ok.Value)
            {
                result = vm.DynamicUrl;
            }
            return result;
        }
        #endregion GetUrl

        #region Highlighted Filter
        /// <summary>
        /// Stored as plain text and not interpreted by this control.
        /// </summary>
        private string _highlightedFilter;
        public string HighlightedFilter
        {
            get => _highlightedFilter;
            set => _highlightedFilter = value;
        }

        protected virtual void HighlightedFilterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A null result means cancel. Unlike Label and TextFormatVariableName, the value is
            // stored exactly as typed, with no trimming and no blank-to-null change.
            var result = InputBox.Query("Highlight Filter", "Enter highlight filter:",  HighlightedFilter, true, null);
            if (result != null)
                HighlightedFilter = result;
        }
        #endregion

        #region Interactivity
        public const string TextFormatVariableNamePropertyName = "TextFormatVariableName";
        private string _textFormatVariableName;
        public string TextFormatVariableName
        {
            get => _textFormatVariableName;
            set
            {
                // Normalized like Label, so blank input clears the variable. The value is copied
                // into TextFormat.VariableName by CreateTextFormat.
                value = string.IsNullOrWhiteSpace(value) ? null : value.Trim();
                if (_textFormatVariableName != value)
                {
                    _textFormatVariableName = value;
                    RaisePropertyChanged(TextFormatVariableNamePropertyName);
                }
            }
        }

        public const string LeadingPropertyName = "Leading";
        private double? _leading;
        public double? Leading
        {
            get => _leading;
            set
            {
                // Null means default leading. The comparison on the nullable type treats null and
                // any number as different, so clearing a set value does notify.
                if (_leading != value)
                {
                    _leading = value;
                    RaisePropertyChanged(LeadingPropertyName);
                }
            }
        }

        /// <summary>
        /// Owned list; the InteractiveBehaviors setter copies items into it instead of keeping the
        /// caller's collection.
        /// </summary>
        private readonly System.Collections.Generic.IList<InteractiveClickBehavior> _interactiveBehaviors = new System.Collections.Generic.List<InteractiveClickBehavior>();

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public System.Collections.Generic.IEnumerable<InteractiveClickBehavior> InteractiveBehaviors
        {
            get => _interactiveBehaviors;
            set
            {
                // A null value clears all behaviors.
                _interactiveBehaviors.Clear();
                if (value != null)
                {
                    foreach (var item in value)
                        _interactiveBehaviors.Add(item);
                }
            }
        }

        /// <summary>
        /// Adapter for the trigger dialog. The getter wraps each behavior as an interactive trigger
        /// in a new list. The setter keeps only triggers whose event is an InteractiveTriggerEvent
        /// and stores their behaviors, dropping any others; a null value throws
        /// ArgumentNullException from Where.
        /// </summary>
        private System.Collections.Generic.IEnumerable<TriggeredBehavior> InteractiveTrigger
        {
            get => InteractiveBehaviors.Select(behavior => TriggeredBehavior.CreateInteractive(behavior)).ToList();
            set => InteractiveBehaviors = value.Where((trigger) => trigger.Event is InteractiveTriggerEvent).Select((trigger) => trigger.Behavior);
        }

        /// <summary>
        /// The dialog only allows interactivity events. A scheduled format template ancestor is
        /// passed as ScheduledItem when one is found, and the behaviors are replaced only on OK.
        /// </summary>
        protected virtual void InteractivityToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var dlg = new TriggerPropertiesDialog(PlayerContext, ListBehaviorControlFactory)
            {
                AllowedEventTypes = new[] { TriggerEventType.Interactivity },
                Triggers = InteractiveTrigger,
                Text = "Interactivity"
            };
            using (dlg)
            {
                var sf = ContextualScheduledContent?.FindFirstAncestor<ScheduledFormatTemplate>();
                if (sf != null)
                    dlg.ScheduledItem = sf;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    InteractiveTrigger = dlg.Triggers;
                }
            }
        }

        /// <summary>
        /// This control does not edit row interactivity itself; the menu item raises this event for
        /// the host to handle.
        /// </summary>
        public event EventHandler RowInteractivityClick;
        protected virtual void OnRowInteractivityClick(EventArgs e)
        {
            var handler = RowInteractivityClick;
            if (handler != null) handler(this, e);
        }
        protected virtual void RowInteractivityToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OnRowInteractivityClick(EventArgs.Empty);
        }

        /// <summary>
        /// Z-order belongs to the parent, so bringing the field to the front or sending it to the
        /// back is only requested through these events.
        /// </summary>
        public event EventHandler BringToFrontRequested;
        protected virtual void OnBringToFrontRequested(EventArgs e)
        {
            var handler = BringToFrontRequested;
            if (handler != null) handler(this, e);
        }

        public event EventHandler SendToBackRequested;
        protected virtual void OnSendToBackRequested(EventArgs e)
        {
            var handler = SendToBackRequested;
            if (handler != null) handler(this, e);
        }
        protected virtual void BringToFrontToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OnBringToFrontRequested(EventArgs.Empty);
        }

        protected virtual void SendToBackToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OnSendToBackRequested(EventArgs.Empty);
        }
        #endregion Interactivity

        #region Alignment
        /// <summary>
        /// Only the nine leaf items are wired to this handler. Their Tag becomes TextAlign, which
        /// raises Alignment through OnTextAlignChanged, and the checks are then refreshed.
        /// </summary>
        private void AlignmentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var menuItem = (ToolStripMenuItem)sender;
            TextAlign = (ContentAlignment)menuItem.Tag;
            UpdateAlignmentMenuItems();
        }

        /// <summary>
        /// The three row items Top, Middle and Bottom, in menu order.
        /// </summary>
        private System.Collections.Generic.IEnumerable<ToolStripMenuItem> VerticalAlignmentMenuItems => alignmentToolStripMenuItem.DropDownItems.Cast<ToolStripMenuItem>();

        /// <summary>
        /// Lazily yields the nine leaf items row by row. The typed foreach casts each item and
        /// would throw on anything that is not a ToolStripMenuItem.
        /// </summary>
        private System.Collections.Generic.IEnumerable<ToolStripMenuItem> HorizontalAlignmentMenuItems
        {
            get
            {
                foreach (ToolStripMenuItem vmi in alignmentToolStripMenuItem.DropDownItems)
                    foreach (ToolStripMenuItem hmi in vmi.DropDownItems)
                        yield return hmi;
            }
        }

        /// <summary>
        /// Maps any alignment to the center of its row, so TopRight gives TopCenter. MiddleLeft
        /// gives MiddleCenter, and everything else, including undefined values, gives BottomCenter.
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
                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:
                default:
                    return ContentAlignment.BottomCenter;
            }
        }

        /// <summary>
        /// For TextAlign = BottomLeft, this checks the Bottom row item and the Left item under
        /// Bottom and unchecks all the others.
        /// </summary>
        private void UpdateAlignmentMenuItems()
        {
            var horizalign = TextAlign;
            var vertalign = VerticalAlignmentFromHorizontal(horizalign);
            foreach (var item in VerticalAlignmentMenuItems)
            {
                var align = (ContentAlignment)item.Tag;
                item.Checked = vertalign == align;
            }
            foreach (var item in HorizontalAlignmentMenuItems)
            {
                var align = (ContentAlignment)item.Tag;
                item.Checked = horizalign == align;
            }
        }
        #endregion Alignment

        /// <summary>
        /// Handlers set Cancel to false to enable row interactivity; see IsRowInteractivityEnabled
        /// for the one-time query.
        /// </summary>
        public event System.ComponentModel.CancelEventHandler QueryRowInteractivity;
        protected virtual void OnQueryRowInteractivity(CancelEventArgs e)
        {
            var handler = QueryRowInteractivity;
            if (handler != null) handler(this, e);
        }

        public event EventHandler DeleteRequested;
        protected virtual void OnDeleteRequested(EventArgs e)
        {
            var handler = DeleteRequested;
            if (handler != null) handler(this, e);
        }

        public event EventHandler<EventArgs> CopyFieldRequested;
        protected virtual void OnCopyFieldRequested(EventArgs e)
        {
            var handler = CopyFieldRequested;
            if (handler != null) handler(this, e);
        }

        public event EventHandler<EventArgs> CopyFormatRequested;
        protected virtual void OnCopyFormatRequested(EventArgs e)
        {
            var handler = CopyFormatRequested;
            if (handler != null) handler(this, e);
        }

        public event EventHandler<EventArgs> PasteFormatRequested;
        protected virtual void OnPasteFormatRequested(EventArgs e)
        {
            var handler = PasteFormatRequested;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Raised each time the menu opens. Setting Cancel hides Paste Format regardless of the
        /// copy flags.
        /// </summary>
        public event EventHandler<CancelEventArgs> BeforeShowPasteFormat;
        protected virtual void OnBeforeShowPasteFormat(CancelEventArgs e)
        {
            var handler = BeforeShowPasteFormat;
            if (handler != null) handler(this, e);
        }

        private void DeleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OnDeleteRequested(EventArgs.Empty);
        }

        /// <summary>
        /// Raised in OnPaintBackground after the BackColor fill and before this control's own
        /// image, so the host can paint what lies behind the field.
        /// </summary>
        public event PaintEventHandler NeedBackground;
        protected virtual void OnNeedBackground(PaintEventArgs e)
        {
            var handler = NeedBackground;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Treats image as drawn in owner's client coordinates at one pixel per pixel, and copies
        /// the part under the clip rectangle. For a field at (50,20) in the owner and a clip of
        /// (0,0,10,10), the source is (50,20,10,10), drawn at (0,0,10,10). A non-empty offset
        /// shifts the source rectangle by that amount.
        /// </summary>
        public virtual void PaintBackgroundImage(Control owner, System.Drawing.Image image, PaintEventArgs e, Point offset)
        {
            var screenBounds = this.RectangleToScreen(e.ClipRectangle);
            if (offset != Point.Empty)
                screenBounds.Offset(offset);
            var clientPoints = owner.RectangleToClient(screenBounds);
            e.Graphics.DrawImage(image, e.ClipRectangle, clientPoints, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Convenience overload with no offset.
        /// </summary>
        public virtual void PaintBackgroundImage(Control owner, System.Drawing.Image image, PaintEventArgs e)
        {
            PaintBackgroundImage(owner, image, e, Point.Empty);
        }

        /// <summary>
        /// Repaints the arrow after the menu closes, so it disappears if the pointer left the field
        /// while the menu was open.
        /// </summary>
        private void ContextMenuStrip1_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            InvalidateMenuButton();
        }

        /// <summary> Work-around for ($&@%&)# separator always visible. </summary>
        private void ContextMenuStrip1_Opened(object sender, EventArgs e)
        {
            // If the first visible item is a separator, as happens when everything above Delete is
            // hidden, that separator is hidden. The loop stops at the first visible item either
            // way.
            foreach (ToolStripItem c in contextMenuStrip1.Items)
            {
                if (c.Visible)
                {
                    if (!(c is ToolStripSeparator))
                        break;
                    c.Visible = false;
                    return;
                }
            }
        }

        protected ContentManager.DataModel.ScheduledContent ContextualScheduledContent => null;

        /// <summary>
        /// Recomputes every item's visibility just before the menu shows, so the Can* flags may
        /// change at any time. It asks BeforeShowPasteFormat first. Each Clear item appears only
        /// when its URL is set, and Highlight Filter follows CanSetHighlightedImage.
        /// </summary>
        protected virtual void ContextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            var ea = new CancelEventArgs();
            OnBeforeShowPasteFormat(ea);

            // Delete and its preceding separator.
            toolStripSeparator1.Visible = CanDelete;
            deleteToolStripMenuItem.Visible = CanDelete;

            conversionToolStripMenuItem.Visible = CanConvertText;
            backgroundImageToolStripMenuItem.Visible = CanSetBackgroundImage;
            clearBackgroundImageToolStripMenuItem.Visible = !DynamicUrl.IsNullOrEmpty(BackgroundImageUrl) && CanSetBackgroundImage;
            highlightedImageToolStripMenuItem.Visible = CanSetHighlightedImage;
            clearHighlightedImageToolStripMenuItem.Visible = !DynamicUrl.IsNullOrEmpty(HighlightedImageUrl) && CanSetHighlightedImage;
            overlayImageToolStripMenuItem.Visible = CanSetOverlayImage;
            clearOverlayImageToolStripMenuItem.Visible = !DynamicUrl.IsNullOrEmpty(OverlayImageUrl) && CanSetOverlayImage;
            highlightedFilterToolStripMenuItem.Visible = CanSetHighlightedImage;

            interactivityToolStripMenuItem.Visible = CanSetInteractivity;
            rowInteractivityToolStripMenuItem.Visible = CanSetRowInteractivity;
            // Uses the lazily cached host answer, so the host is queried only on the first
            // opening.
            if (CanSetRowInteractivity)
                rowInteractivityToolStripMenuItem.Enabled = IsRowInteractivityEnabled;

            leadingToolStripMenuItem.Visible = CanSetLeading && CanShowTextFormatMenuItems;
            textFormatVariableMenuItem.Visible = CanSetTextFormatVariable && CanShowTextFormatMenuItems;
            alignmentToolStripMenuItem.Visible = CanAlignText && CanShowTextFormatMenuItems;
            fontToolStripMenuItem.Visible = CanEditFont && CanShowTextFormatMenuItems;
            sizeBehaviorToolStripMenuItem.Visible = CanSetSizeBehavior;
            paginationToolStripMenuItem.Visible = CanSetPagination;
            foreColorToolStripMenuItem.Visible = CanEditForeColor && CanShowTextFormatMenuItems;
            frameToolStripMenuItem.Visible = CanEditFrame && CanShowTextFormatMenuItems;
            copyFormatToolStripMenuItem.Visible = CanCopyFormat;
            pasteFormatToolStripMenuItem.Visible = (CanCopyFormat || CanOverridePasteFormat) && !ea.Cancel;
            copyToolStripMenuItem.Visible = CanCopy;
            sendToBackToolStripMenuItem.Visible = CanBringToFrontAndSendToBack;
            bringToFrontToolStripMenuItem.Visible = CanBringToFrontAndSendToBack;
        }

        /// <summary>
        /// Repaints only the arrow's rectangle instead of the whole field.
        /// </summary>
        protected virtual void InvalidateMenuButton()
        {
            Invalidate(MenuButtonBounds);
        }

        /// <summary>
        /// Nothing is drawn here while editing, because the editor control covers the text. The
        /// background still comes from OnPaintBackground. The hover test converts the client area
        /// to screen coordinates because MousePosition is in screen coordinates.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!IsEditing)
            {
                base.OnPaint(e);
                // Overlay image must be painted on top of text, e.g. base.OnPaint.
                DrawOverlayImage(e);
                // Menu button must be drawn on top of everything.
                if (RectangleToScreen(ClientRectangle).Contains(Control.MousePosition))
                {
                    e.Graphics.DrawImage(MenuButtonImage, MenuButtonBounds);
                }
            }
        }

        /// <summary>
        /// Stretches the whole image into the client area without keeping its aspect ratio; for
        /// example, a 200x100 image in a 100x100 field is squeezed horizontally.
        /// </summary>
        protected virtual void DrawBgImage(PaintEventArgs pevent)
        {
            if (_bgImage != null)
            {
                var srcRect = new Rectangle(0, 0, _bgImage.Width, _bgImage.Height);
                var destRect = ClientRectangle;
                pevent.Graphics.DrawImage(_bgImage, destRect, srcRect, GraphicsUnit.Pixel);
            }
        }

        protected virtual void DrawHighlightedImage(PaintEventArgs pevent)
        {
            if (_highlightedImage != null)
            {
                var srcRect = new Rectangle(0, 0, _highlightedImage.Width, _highlightedImage.Height);
                var destRect = ClientRectangle;
                pevent.Graphics.DrawImage(_highlightedImage, destRect, srcRect, GraphicsUnit.Pixel);
            }
        }

        protected virtual void DrawOverlayImage(PaintEventArgs pevent)
        {
            if (_overlayImage != null)
            {
                var srcRect = new Rectangle(0, 0, _overlayImage.Width, _overlayImage.Height);
                var destRect = ClientRectangle;
                pevent.Graphics.DrawImage(_overlayImage, destRect, srcRect, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// Layers go from bottom to top: the base BackColor fill, the host's NeedBackground
        /// painting, this control's background image, and finally the frame, or a dotted outline
        /// when there is none.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            base.OnPaintBackground(pevent);
            OnNeedBackground(pevent);
            DrawBgImage(pevent);

            if (Frame == null)
            {
                // With no frame, a dotted ControlDarkDark outline of the client area is drawn.
                ControlPaint.DrawBorder(pevent.Graphics, ClientRectangle, SystemColors.ControlDarkDark, ButtonBorderStyle.Dotted);
            }
            else
            {
                LabelFramePainter.Paint(Frame, pevent.Graphics, ClientRectangle);
            }
        }

        public event EventHandler EditBegin;
        protected virtual void OnEditBegin(EventArgs e)
        {
            var handler = EditBegin;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Raised after CommitEdit by the editor's own commit and on every loss of focus, even when
        /// nothing was being edited.
        /// </summary>
        public event EventHandler EditCommit;
        protected virtual void OnEditCommit(EventArgs e)
        {
            var handler = EditCommit;
            if (handler != null) handler(this, e);
        }

        public event EventHandler EditCancel;
        protected virtual void OnEditCancel(EventArgs e)
        {
            var handler = EditCancel;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Key-downs that the editor claims are reported as handled, so neither the base class nor
        /// the parent treats them as command keys such as menu shortcuts. The check does not depend
        /// on an edit being in progress.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            bool result;
            if (msg.Msg == 256 && Editor != null && Editor.HandlesKeyCode(keyData))// WM_KEYDOWN
            {
                result = true; // The editor handles it.
            }
            else
            {
                result = base.ProcessCmdKey(ref msg, keyData);
            }
            return result;
        }

        /// <summary>
        /// A double click is turned into a single left OnMouseDown. The coordinates are read as
        /// signed words of LParam, so negative positions survive. The base WndProc is skipped, so
        /// no DoubleClick event is raised, and a double click during editing commits the edit like
        /// any other press.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x0203) // WM_LBUTTONDBLCLK
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, ContentManager.Util.Forms.SignedLOWORD(m.LParam), ContentManager.Util.Forms.SignedHIWORD(m.LParam), 0));
                return;
            }
            base.WndProc(ref m);
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            // Each override lets the base class run first and then notifies PropertyChanged
            // listeners under the matching name constant.
            base.OnLocationChanged(e);
            RaisePropertyChanged(LocationPropertyName);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            RaisePropertyChanged(SizePropertyName);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            // While editing, outside changes to Text are pushed into the editor so it shows them.
            // CommitEdit clears the flag before assigning Text, so its own assignment is not
            // echoed back.
            if (_isEditing && Editor != null)
            {
                Editor.Value = Text;
            }
            base.OnTextChanged(e);
            // The name sent is TextPropertyName, whose value is not "Text", so listeners must
            // compare against the constant.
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

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Builds event args only when someone is subscribed.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public const string LocationPropertyName = "Location";
        public const string SizePropertyName = "Size";
        public const string TextPropertyName = "TextProperty";
        public const string AlignmentPropertyName = "Alignment";
        public const string ForeColorPropertyName = "ForeColor";

        /// <summary>
        /// The SizeBehavior setter ignores a click on the already current item and otherwise
        /// updates the checks and notifies.
        /// </summary>
        private void SizeBehaviorMenuItem_Click(object sender, EventArgs e)
        {
            var menuItem = (ToolStripMenuItem)sender;
            SizeBehavior = (TextSizeBehavior)menuItem.Tag;
        }

        /// <summary>
        /// Fetches the three images one after another, so the overlay waits for the others. Each
        /// retrieval catches its own download errors.
        /// </summary>
        private async void FieldControl_HandleCreated(object sender, EventArgs e)
        {
            await RetrieveBackgroundImageAsync();
            await RetrieveHighlightedImageAsync();
            await RetrieveOverlayImageAsync();
        }

        /// <summary>
        /// Opens a dialog by string key; keys must match exactly as written here, and unknown keys
        /// are ignored. It calls the handlers directly, so it does not check the Can* flags that
        /// govern menu visibility.
        /// </summary>
        public void TriggerDialog(string dialogType)
        {
            switch (dialogType)
            {
                case "RowInteractivity":
                    // No args, sender isn't used.
                    RowInteractivityToolStripMenuItem_Click(this, null);
                    break;

                case "HighlightImage":
                    HighlightedImageToolStripMenuItem_Click(this, null);
                    break;

                case "Pagination":
                    PaginationToolStripMenuItem_Click(this, null);
                    break;

                case "DataType":
                    ConversionToolStripMenuItem_Click(this, null);  //no args, sender isn't used.
                    break;

                case "HightlightFilter":
                     HighlightedFilterToolStripMenuItem_Click(this, null);
                    break;

                case "Interactivity":
                    InteractivityToolStripMenuItem_Click(this, null);
                    break;
            }
        }

        #region ITrackable
        /// <summary>
        /// Reference bounds kept apart from Bounds; ScaleBounds derives the on-screen Bounds from
        /// them.
        /// </summary>
        public Rectangle ActualBounds { get; set; }
        public Point PreviousLocation { get; set; }
        public Size PreviousSize { get; set; }

        /// <summary>
        /// Adds the deltas to ActualBounds only and leaves Bounds alone; for example,
        /// (10,10,100,20) with deltas (5,0,10,0) becomes (15,10,110,20).
        /// </summary>
        public void AdjustActualBounds(int deltaX, int deltaY, int deltaWidth, int deltaHeight)
        {
            ActualBounds = new Rectangle(ActualBounds.X + deltaX, ActualBounds.Y + deltaY, ActualBounds.Width + deltaWidth, ActualBounds.Height + deltaHeight);
        }

        /// <summary>
        /// Each coordinate is multiplied as a decimal and truncated toward zero, so X = 15 at scale
        /// 1.5 gives 22. Values beyond int range throw OverflowException. The scaled location and
        /// size are also recorded as the previous values, and Size is raised explicitly after
        /// Bounds changes.
        /// </summary>
        public void ScaleBounds(decimal scale)
        {
            var scaledBounds = new Rectangle((int)(ActualBounds.X * scale), (int)(ActualBounds.Y * scale), (int)(ActualBounds.Width * scale), (int)(ActualBounds.Height * scale));
            PreviousLocation = scaledBounds.Location;
            PreviousSize = scaledBounds.Size;
            Bounds = scaledBounds;
            RaisePropertyChanged(FieldControl.SizePropertyName);
        }
        #endregion ITrackable

        #region Dispose, Designer
        /// <summary>
        /// Container that owns the context menu, so disposing it releases the menu.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Releases the background image and the component container when disposing, then lets the
        /// base class finish.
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

        /// <summary>
        /// Designer-style setup. Layout is suspended while the menu items are created, and the
        /// context menu is filled in display order with the separator and Delete last. Click
        /// handlers are wired here, while the size behavior submenu stays empty until
        /// AvailableSizeBehaviors is assigned. UseMnemonic is false, so an ampersand in the field's
        /// text shows literally.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.fontToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sizeBehaviorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.paginationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.foreColorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.frameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.alignmentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alignTopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alignTopLeftToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alignTopCenterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alignTopRightToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alignMiddleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alignMiddleLeftToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alignMiddleCenterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alignMiddleRightToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alignBottomToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alignBottomLeftToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alignBottomCenterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alignBottomRightToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.textFormatVariableMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.conversionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.backgroundImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearBackgroundImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.highlightedImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearHighlightedImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.overlayImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearOverlayImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.highlightedFilterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.interactivityToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rowInteractivityToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bringToFrontToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sendToBackToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyFormatToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteFormatToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.leadingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            //
            // fontToolStripMenuItem
            //
            this.fontToolStripMenuItem.Image = global::ContentManager.UI.Forms.Properties.Resources.FontImage;
            this.fontToolStripMenuItem.Name = "fontToolStripMenuItem";
            this.fontToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.fontToolStripMenuItem.Text = "&Font";
            this.fontToolStripMenuItem.Click += new System.EventHandler(this.FontToolStripMenuItem_Click);
            //
            // sizeBehaviorToolStripMenuItem
            //
            this.sizeBehaviorToolStripMenuItem.Name = "sizeBehaviorToolStripMenuItem";
            this.sizeBehaviorToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.sizeBehaviorToolStripMenuItem.Text = "&Size Behavior";
            //
            // paginationToolStripMenuItem
            //
            this.paginationToolStripMenuItem.Name = "paginationToolStripMenuItem";
            this.paginationToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.paginationToolStripMenuItem.Text = "&Pagination";
            this.paginationToolStripMenuItem.Click += new System.EventHandler(this.PaginationToolStripMenuItem_Click);
            //
            // foreColorToolStripMenuItem
            //
            this.foreColorToolStripMenuItem.Image = global::ContentManager.UI.Forms.Properties.Resources.ChooseColorImage;
            this.foreColorToolStripMenuItem.Name = "foreColorToolStripMenuItem";
            this.foreColorToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.foreColorToolStripMenuItem.Text = "Font &Color";
            this.foreColorToolStripMenuItem.Click += new System.EventHandler(this.ForeColorToolStripMenuItem_Click);
            //
            // frameToolStripMenuItem
            //
            this.frameToolStripMenuItem.Name = "frameToolStripMenuItem";
            this.frameToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.frameToolStripMenuItem.Text = "Fra&me";
            this.frameToolStripMenuItem.Click += new System.EventHandler(this.FrameToolStripMenuItem_Click);
            //
            // toolStripSeparator1
            //
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(201, 6);
            //
            // deleteToolStripMenuItem
            //
            this.deleteToolStripMenuItem.Image = global::ContentManager.UI.Forms.Properties.Resources.DeleteHS;
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.deleteToolStripMenuItem.Text = "&Delete";
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.DeleteToolStripMenuItem_Click);
            //
            // contextMenuStrip1
            //
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fontToolStripMenuItem,
            this.sizeBehaviorToolStripMenuItem,
            this.foreColorToolStripMenuItem,
            this.frameToolStripMenuItem,
            this.alignmentToolStripMenuItem,
            this.leadingToolStripMenuItem,
            this.textFormatVariableMenuItem,
            this.paginationToolStripMenuItem,
            this.conversionToolStripMenuItem,
            this.backgroundImageToolStripMenuItem,
            this.clearBackgroundImageToolStripMenuItem,
            this.highlightedImageToolStripMenuItem,
            this.clearHighlightedImageToolStripMenuItem,
            this.overlayImageToolStripMenuItem,
            this.clearOverlayImageToolStripMenuItem,
            this.highlightedFilterToolStripMenuItem,
            this.interactivityToolStripMenuItem,
            this.rowInteractivityToolStripMenuItem,
            this.bringToFrontToolStripMenuItem,
            this.sendToBackToolStripMenuItem,
            this.copyFormatToolStripMenuItem,
            this.pasteFormatToolStripMenuItem,
            this.copyToolStripMenuItem,
            this.toolStripSeparator1,
            this.deleteToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(205, 538);
            this.contextMenuStrip1.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.ContextMenuStrip1_Closed);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.ContextMenuStrip1_Opening);
            this.contextMenuStrip1.Opened += new System.EventHandler(this.ContextMenuStrip1_Opened);
            //
            // alignmentToolStripMenuItem
            //
            this.alignmentToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.alignTopToolStripMenuItem,
            this.alignMiddleToolStripMenuItem,
            this.alignBottomToolStripMenuItem});
            this.alignmentToolStripMenuItem.Name = "alignmentToolStripMenuItem";
            this.alignmentToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.alignmentToolStripMenuItem.Text = "&Alignment";
            //
            // alignTopToolStripMenuItem
            //
            this.alignTopToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.alignTopLeftToolStripMenuItem,
            this.alignTopCenterToolStripMenuItem,
            this.alignTopRightToolStripMenuItem});
            this.alignTopToolStripMenuItem.Name = "alignTopToolStripMenuItem";
            this.alignTopToolStripMenuItem.Size = new System.Drawing.Size(114, 22);
            this.alignTopToolStripMenuItem.Text = "&Top";
            //
            // alignTopLeftToolStripMenuItem
            //
            this.alignTopLeftToolStripMenuItem.Image = ContentManager.UI.Forms.Properties.Resources.AlignLeft;
            this.alignTopLeftToolStripMenuItem.Name = "alignTopLeftToolStripMenuItem";
            this.alignTopLeftToolStripMenuItem.Size = new System.Drawing.Size(109, 22);
            this.alignTopLeftToolStripMenuItem.Text = "&Left";
            this.alignTopLeftToolStripMenuItem.Click += new System.EventHandler(this.AlignmentToolStripMenuItem_Click);
            //
            // alignTopCenterToolStripMenuItem
            //
            this.alignTopCenterToolStripMenuItem.Image = ContentManager.UI.Forms.Properties.Resources.AlignCenter;
            this.alignTopCenterToolStripMenuItem.Name = "alignTopCenterToolStripMenuItem";
            this.alignTopCenterToolStripMenuItem.Size = new System.Drawing.Size(109, 22);
            this.alignTopCenterToolStripMenuItem.Text = "&Center";
            this.alignTopCenterToolStripMenuItem.Click += new System.EventHandler(this.AlignmentToolStripMenuItem_Click);
            //
            // alignTopRightToolStripMenuItem
            //
            this.alignTopRightToolStripMenuItem.Image = ContentManager.UI.Forms.Properties.Resources.AlignRight;
            this.alignTopRightToolStripMenuItem.Name = "alignTopRightToolStripMenuItem";
            this.alignTopRightToolStripMenuItem.Size = new System.Drawing.Size(109, 22);
            this.alignTopRightToolStripMenuItem.Text = "&Right";
            this.alignTopRightToolStripMenuItem.Click += new System.EventHandler(this.AlignmentToolStripMenuItem_Click);
            //
            // alignMiddleToolStripMenuItem
            //
            this.alignMiddleToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.alignMiddleLeftToolStripMenuItem,
            this.alignMiddleCenterToolStripMenuItem,
            this.alignMiddleRightToolStripMenuItem});
            this.alignMiddleToolStripMenuItem.Name = "alignMiddleToolStripMenuItem";
            this.alignMiddleToolStripMenuItem.Size = new System.Drawing.Size(114, 22);
            this.alignMiddleToolStripMenuItem.Text = "&Middle";
            //
            // alignMiddleLeftToolStripMenuItem
            //
            this.alignMiddleLeftToolStripMenuItem.Image = ContentManager.UI.Forms.Properties.Resources.AlignLeft;
            this.alignMiddleLeftToolStripMenuItem.Name = "alignMiddleLeftToolStripMenuItem";
            this.alignMiddleLeftToolStripMenuItem.Size = new System.Drawing.Size(109, 22);
            this.alignMiddleLeftToolStripMenuItem.Text = "&Left";
            this.alignMiddleLeftToolStripMenuItem.Click += new System.EventHandler(this.AlignmentToolStripMenuItem_Click);
            //
            // alignMiddleCenterToolStripMenuItem
            //
            this.alignMiddleCenterToolStripMenuItem.Image = ContentManager.UI.Forms.Properties.Resources.AlignCenter;
            this.alignMiddleCenterToolStripMenuItem.Name = "alignMiddleCenterToolStripMenuItem";
            this.alignMiddleCenterToolStripMenuItem.Size = new System.Drawing.Size(109, 22);
            this.alignMiddleCenterToolStripMenuItem.Text = "&Center";
            this.alignMiddleCenterToolStripMenuItem.Click += new System.EventHandler(this.AlignmentToolStripMenuItem_Click);
            //
            // alignMiddleRightToolStripMenuItem
            //
            this.alignMiddleRightToolStripMenuItem.Image = ContentManager.UI.Forms.Properties.Resources.AlignRight;
            this.alignMiddleRightToolStripMenuItem.Name = "alignMiddleRightToolStripMenuItem";
            this.alignMiddleRightToolStripMenuItem.Size = new System.Drawing.Size(109, 22);
            this.alignMiddleRightToolStripMenuItem.Text = "&Right";
            this.alignMiddleRightToolStripMenuItem.Click += new System.EventHandler(this.AlignmentToolStripMenuItem_Click);
            //
            // alignBottomToolStripMenuItem
            //
            this.alignBottomToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.alignBottomLeftToolStripMenuItem,
            this.alignBottomCenterToolStripMenuItem,
            this.alignBottomRightToolStripMenuItem});
            this.alignBottomToolStripMenuItem.Name = "alignBottomToolStripMenuItem";
            this.alignBottomToolStripMenuItem.Size = new System.Drawing.Size(114, 22);
            this.alignBottomToolStripMenuItem.Text = "&Bottom";
            //
            // alignBottomLeftToolStripMenuItem
            //
            this.alignBottomLeftToolStripMenuItem.Image = ContentManager.UI.Forms.Properties.Resources.AlignLeft;
            this.alignBottomLeftToolStripMenuItem.Name = "alignBottomLeftToolStripMenuItem";
            this.alignBottomLeftToolStripMenuItem.Size = new System.Drawing.Size(109, 22);
            this.alignBottomLeftToolStripMenuItem.Text = "&Left";
            this.alignBottomLeftToolStripMenuItem.Click += new System.EventHandler(this.AlignmentToolStripMenuItem_Click);
            //
            // alignBottomCenterToolStripMenuItem
            //
            this.alignBottomCenterToolStripMenuItem.Image = ContentManager.UI.Forms.Properties.Resources.AlignCenter;
            this.alignBottomCenterToolStripMenuItem.Name = "alignBottomCenterToolStripMenuItem";
            this.alignBottomCenterToolStripMenuItem.Size = new System.Drawing.Size(109, 22);
            this.alignBottomCenterToolStripMenuItem.Text = "&Center";
            this.alignBottomCenterToolStripMenuItem.Click += new System.EventHandler(this.AlignmentToolStripMenuItem_Click);
            //
            // alignBottomRightToolStripMenuItem
            //
            this.alignBottomRightToolStripMenuItem.Image = ContentManager.UI.Forms.Properties.Resources.AlignRight;
            this.alignBottomRightToolStripMenuItem.Name = "alignBottomRightToolStripMenuItem";
            this.alignBottomRightToolStripMenuItem.Size = new System.Drawing.Size(109, 22);
            this.alignBottomRightToolStripMenuItem.Text = "&Right";
            this.alignBottomRightToolStripMenuItem.Click += new System.EventHandler(this.AlignmentToolStripMenuItem_Click);
            //
            // textFormatVariableMenuItem
            //
            this.textFormatVariableMenuItem.Name = "textFormatVariableMenuItem";
            this.textFormatVariableMenuItem.Size = new System.Drawing.Size(204, 22);
            this.textFormatVariableMenuItem.Text = "Text Format &Variable";
            this.textFormatVariableMenuItem.Click += new System.EventHandler(this.TextFormatVariableMenuItem_Click);
            //
            // conversionToolStripMenuItem
            //
            this.conversionToolStripMenuItem.Name = "conversionToolStripMenuItem";
            this.conversionToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.conversionToolStripMenuItem.Text = "F&ormatting";
            this.conversionToolStripMenuItem.Click += new System.EventHandler(this.ConversionToolStripMenuItem_Click);
            //
            // backgroundImageToolStripMenuItem
            //
            this.backgroundImageToolStripMenuItem.Name = "backgroundImageToolStripMenuItem";
            this.backgroundImageToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.backgroundImageToolStripMenuItem.Text = "&Background Image";
            this.backgroundImageToolStripMenuItem.Click += new System.EventHandler(this.BackgroundImageToolStripMenuItem_Click);
            //
            // clearBackgroundImageToolStripMenuItem
            //
            this.clearBackgroundImageToolStripMenuItem.Name = "clearBackgroundImageToolStripMenuItem";
            this.clearBackgroundImageToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.clearBackgroundImageToolStripMenuItem.Text = "C&lear Background Image";
            this.clearBackgroundImageToolStripMenuItem.Click += new System.EventHandler(this.ClearBackgroundImageToolStripMenuItem_Click);
            //
            // highlightedImageToolStripMenuItem
            //
            this.highlightedImageToolStripMenuItem.Name = "highlightedImageToolStripMenuItem";
            this.highlightedImageToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.highlightedImageToolStripMenuItem.Text = "&Highlighted Image";
            this.highlightedImageToolStripMenuItem.Click += new System.EventHandler(this.HighlightedImageToolStripMenuItem_Click);
            //
            // clearHighlightedImageToolStripMenuItem
            //
            this.clearHighlightedImageToolStripMenuItem.Name = "clearHighlightedImageToolStripMenuItem";
            this.clearHighlightedImageToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.clearHighlightedImageToolStripMenuItem.Text = "Clear H&ighlighted Image";
            this.clearHighlightedImageToolStripMenuItem.Click += new System.EventHandler(this.ClearHighlightedImageToolStripMenuItem_Click);
            //
            // overlayImageToolStripMenuItem
            //
            this.overlayImageToolStripMenuItem.Name = "overlayImageToolStripMenuItem";
            this.overlayImageToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.overlayImageToolStripMenuItem.Text = "&Overlay Image";
            this.overlayImageToolStripMenuItem.Click += new System.EventHandler(this.OverlayImageToolStripMenuItem_Click);
            //
            // clearOverlayImageToolStripMenuItem
            //
            this.clearOverlayImageToolStripMenuItem.Name = "clearOverlayImageToolStripMenuItem";
            this.clearOverlayImageToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.clearOverlayImageToolStripMenuItem.Text = "Clear O&verlay Image";
            this.clearOverlayImageToolStripMenuItem.Click += new System.EventHandler(this.ClearOverlayImageToolStripMenuItem_Click);
            //
            // highlightedFilterToolStripMenuItem
            //
            this.highlightedFilterToolStripMenuItem.Name = "highlightedFilterToolStripMenuItem";
            this.highlightedFilterToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.highlightedFilterToolStripMenuItem.Text = "Hi&ghlight Filter";
            this.highlightedFilterToolStripMenuItem.Click += new System.EventHandler(this.HighlightedFilterToolStripMenuItem_Click);
            //
            // interactivityToolStripMenuItem
            //
            this.interactivityToolStripMenuItem.Name = "interactivityToolStripMenuItem";
            this.interactivityToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.interactivityToolStripMenuItem.Text = "&Interactivity";
            this.interactivityToolStripMenuItem.Click += new System.EventHandler(this.InteractivityToolStripMenuItem_Click);
            //
            // rowInteractivityToolStripMenuItem
            //
            this.rowInteractivityToolStripMenuItem.Name = "rowInteractivityToolStripMenuItem";
            this.rowInteractivityToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.rowInteractivityToolStripMenuItem.Text = "&Row Interactivity";
            this.rowInteractivityToolStripMenuItem.Click += new System.EventHandler(this.RowInteractivityToolStripMenuItem_Click);
            //
            // bringToFrontToolStripMenuItem
            //
            this.bringToFrontToolStripMenuItem.Name = "bringToFrontToolStripMenuItem";
            this.bringToFrontToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.bringToFrontToolStripMenuItem.Text = "&Bring to Front";
            this.bringToFrontToolStripMenuItem.Click += new System.EventHandler(this.BringToFrontToolStripMenuItem_Click);
            //
            // sendToBackToolStripMenuItem
            //
            this.sendToBackToolStripMenuItem.Name = "sendToBackToolStripMenuItem";
            this.sendToBackToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.sendToBackToolStripMenuItem.Text = "&Send to Back";
            this.sendToBackToolStripMenuItem.Click += new System.EventHandler(this.SendToBackToolStripMenuItem_Click);
            //
            // copyFormatToolStripMenuItem
            //
            this.copyFormatToolStripMenuItem.Name = "copyFormatToolStripMenuItem";
            this.copyFormatToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.copyFormatToolStripMenuItem.Text = "Copy Format";
            this.copyFormatToolStripMenuItem.Click += new System.EventHandler(this.CopyFormatToolStripMenuItem_Click);
            //
            // pasteFormatToolStripMenuItem
            //
            this.pasteFormatToolStripMenuItem.Name = "pasteFormatToolStripMenuItem";
            this.pasteFormatToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.pasteFormatToolStripMenuItem.Text = "Paste Format";
            this.pasteFormatToolStripMenuItem.Click += new System.EventHandler(this.PasteFormatToolStripMenuItem_Click);
            //
            // copyToolStripMenuItem
            //
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
            this.copyToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.copyToolStripMenuItem.Text = "&Copy";
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.CopyToolStripMenuItem_Click);
            //
            // leadingToolStripMenuItem
            //
            this.leadingToolStripMenuItem.Name = "leadingToolStripMenuItem";
            this.leadingToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.leadingToolStripMenuItem.Text = "&Leading";
            this.leadingToolStripMenuItem.Click += new System.EventHandler(this.LeadingToolStripMenuItem_Click);
            //
            // FieldControl
            //
            this.UseMnemonic = false;
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ToolStripMenuItem fontToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sizeBehaviorToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem paginationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem foreColorToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem frameToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        /// <summary>
        /// Protected so subclasses can add or adjust items; it belongs to components and is
        /// disposed with them.
        /// </summary>
        protected System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem alignmentToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem alignTopToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem alignMiddleToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem alignBottomToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem alignTopLeftToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem alignTopCenterToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem alignTopRightToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem alignMiddleLeftToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem alignMiddleCenterToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem alignMiddleRightToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem alignBottomLeftToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem alignBottomCenterToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem alignBottomRightToolStripMenuItem;
        /// <summary>
        /// The items from here on are protected so subclasses can change their visibility or
        /// handlers, while the format and alignment items above stay private.
        /// </summary>
        protected System.Windows.Forms.ToolStripMenuItem conversionToolStripMenuItem;
        protected System.Windows.Forms.ToolStripMenuItem backgroundImageToolStripMenuItem;
        protected System.Windows.Forms.ToolStripMenuItem clearBackgroundImageToolStripMenuItem;
        protected System.Windows.Forms.ToolStripMenuItem highlightedImageToolStripMenuItem;
        protected System.Windows.Forms.ToolStripMenuItem clearHighlightedImageToolStripMenuItem;
        protected System.Windows.Forms.ToolStripMenuItem overlayImageToolStripMenuItem;
        protected System.Windows.Forms.ToolStripMenuItem clearOverlayImageToolStripMenuItem;
        protected System.Windows.Forms.ToolStripMenuItem highlightedFilterToolStripMenuItem;
        protected System.Windows.Forms.ToolStripMenuItem interactivityToolStripMenuItem;
        protected System.Windows.Forms.ToolStripMenuItem rowInteractivityToolStripMenuItem;
        protected System.Windows.Forms.ToolStripMenuItem bringToFrontToolStripMenuItem;
        protected System.Windows.Forms.ToolStripMenuItem sendToBackToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyFormatToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pasteFormatToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem textFormatVariableMenuItem;
        private System.Windows.Forms.ToolStripMenuItem leadingToolStripMenuItem;
        #endregion Dispose, Designer
    }
}
