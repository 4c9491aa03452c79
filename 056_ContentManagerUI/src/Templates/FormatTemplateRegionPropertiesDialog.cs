/*
 * Edits one FormatTemplateRegion in a modal tabbed form. Read copies the region into the controls
 * and into private state, cloning the border, text format, effect data and click behaviors.
 * Sub-dialogs change that state, and CheckValidity enables OK only while the inputs parse. Write
 * copies everything back onto a region and saves the ACL through a provider. Interactivity belongs
 * to ScheduledRegion, so its controls show only while that property is non-null, and its behaviors
 * load in Read or in the property setter, whichever runs later.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.UI.Contents;
using ContentManager.UI.Forms;
using ContentManager.UI.PropertyControls;
using ContentManager.UI.Settings;
using ContentManager.UI.Subjects;
using ContentManager.UI.Utilities;
using ContentManager.UI.ViewModels;
using ContentManager.UI.Wpf;
using ZalvaTro.Download.Context;
using ContentManager.UI.Forms.Triggers;
using UiUtil = ContentManager.UI.Utilities.UiUtil;

namespace ContentManager.UI.Templates
{
    /// <summary>
    /// Holds working copies of the region's settings, so edits reach a region only when Write is
    /// called.
    /// </summary>
    internal class FormatTemplateRegionPropertiesDialog : Form
    {
        /// <summary>
        /// Passed to the URL, border and variables controls and the security editor; its DataHelper
        /// decides whether the security tab appears and renders behavior descriptions.
        /// </summary>
        private readonly IPlayerContext _context;
        /// <summary>
        /// Used to find where the edited region is scheduled and to read its variables.
        /// </summary>
        private readonly Services.IDataProviderHelper _dataHelper;
        /// <summary>
        /// Set by Read; ContentTypesButton_Click uses it to look up scheduled occurrences, so that
        /// button relies on Read having run first.
        /// </summary>
        private FormatTemplateRegion _region;

        /// <summary>
        /// The text shown when all content types are allowed.
        /// </summary>
        protected const string ALL_CONTENT_TYPES = "All";

        /// <summary>Separator to use between a small list of content type names when they are all displayed to the user.</summary>
        protected const string CONTENT_TYPE_SEPARATOR = ",";

        /// <summary>
        /// When true, any content type is allowed, the text box shows ALL_CONTENT_TYPES, and
        /// CheckValidity accepts an empty type list.
        /// </summary>
        protected bool _allowAllContent = true;
        /// <summary>
        /// Mutated in place rather than replaced; Write assigns this list object to the region's
        /// AllowedContentTypes.
        /// </summary>
        protected readonly List<System.Type> _allowedContentTypes = new();

        /// <summary>
        /// Backing value only; the TextFormat getter may return a default format when this is null.
        /// </summary>
        protected TextFormat? _textFormat;

        private EffectData? _effectData;

        private ScheduledFormatTemplateRegion? _scheduledRegion;

        /// <summary>
        /// Holds clones made by the InteractiveBehaviors setter, so dialog edits never touch the
        /// scheduled region's own behavior objects before Write.
        /// </summary>
        private readonly IList<InteractiveClickBehavior>
            _interactiveBehaviors = new List<InteractiveClickBehavior>();

        /// <summary>
        /// Builds the designer controls; the public constructor chains here so every control exists
        /// before it is configured.
        /// </summary>
        private FormatTemplateRegionPropertiesDialog()
        {
            InitializeComponent();
        }

        public FormatTemplateRegionPropertiesDialog(IPlayerContext context, Services.IDataProviderHelper dataHelper)
            : this()
        {
            _context = context;
            _dataHelper = dataHelper;

            // The RSS transform control accepts only the file extensions registered for syndicated
            // content.
            _rssTransformControl.Context = context;
            _rssTransformControl.ValidExtensions = ContentDescriptor.ValidFileExtensions(typeof(SyndicatedContent));

            backgroundUrlControl.Context = context;
            backgroundUrlControl.FileDialogFilter = ContentDescriptor.FileDialogFilter(typeof(ImageContent));
            // Browsing may pick image or video content, while the file filter and the allowed
            // extensions come from the image type only.
            backgroundUrlControl.BrowseContentTypes = new[] { typeof(ImageContent), typeof(VideoContent) };
            backgroundUrlControl.ValidExtensions = ContentDescriptor.ValidFileExtensions(typeof(ImageContent));

            borderPropertiesControl.Context = context;
            variablesPropertiesControl.Context = context;

            // The combo box must hold its items before Read sets SelectedIndex from the region's
            // scroll behavior.
            InitializeScrollBehaviorComboBox();

            AcceptButton = okButton;
            CancelButton = cancelButton;

            // Going through the setter hides the four interactivity controls until a scheduled
            // region is supplied.
            ScheduledRegion = null;
        }

        /// <summary>
        /// Read and Write cast between the item index and TextScrollBehavior, so the order of these
        /// three items must match the enum's values starting at 0.
        /// </summary>
        private void InitializeScrollBehaviorComboBox()
        {
            scrollBehaviorComboBox.BeginUpdate();
            scrollBehaviorComboBox.Items.Clear();
            scrollBehaviorComboBox.Items.Add("Text scrolls right to left");
            scrollBehaviorComboBox.Items.Add("Text scrolls left to right");
            scrollBehaviorComboBox.Items.Add("Determine scroll direction from current language");
            scrollBehaviorComboBox.SelectedIndex = 0;
            scrollBehaviorComboBox.EndUpdate();
        }

        private void CheckValidity()
        {
            // Example: with _allowAllContent false and no selected types, OK stays disabled even
            // when name, location and size are valid; the size must also be positive in both
            // parts.
            okButton.Enabled = !string.IsNullOrEmpty(nameTextBox.Text) &&
                               Util.Forms.Is2DTextValid(locationTextBox.Text, Util.Forms.PointSeparators) &&
                               Util.Forms.Is2DTextValidAndPositive(sizeTextBox.Text, Util.Forms.SizeSeparators) &&
                               (_allowedContentTypes.Count > 0 || _allowAllContent) &&
                               borderShapePropertiesControl.IsValid &&
                               _rssTransformControl.IsValid &&
                               backgroundUrlControl.IsValid;
        }

        /// <summary>
        /// Each text change re-runs the full validity check instead of tracking fields one by one.
        /// </summary>
        private void NameTextBox_TextChanged(object sender, System.EventArgs e)
        {
            CheckValidity();
        }

        private void LocationTextBox_TextChanged(object sender, System.EventArgs e)
        {
            CheckValidity();
        }

        private void SizeTextBox_TextChanged(object sender, System.EventArgs e)
        {
            CheckValidity();
        }

        public IEnumerable<InteractiveClickBehavior> InteractiveBehaviors
        {
            // Returns the live internal list, so InteractiveTriggers and Write see the current
            // edits.
            get => _interactiveBehaviors;
            set
            {
                // A null value just leaves the list empty; any other value is cloned item by item
                // so later edits stay local.
                _interactiveBehaviors.Clear();
                if (value != null)
                {
                    foreach (var b in value)
                    {
                        _interactiveBehaviors.Add(
                            (InteractiveClickBehavior) b.Clone());
                    }
                }

                UpdateInteractivityTextBox();
            }
        }

        public TextFormat? TextFormat
        {
            // When no format is set but the variable box has non-blank text, the default text
            // content format is returned instead; in every case the text box value is written into
            // VariableName on the returned object. Example: _textFormat null and "headline" typed
            // gives the default format carrying VariableName "headline".
            get
            {
                TextFormat? format = _textFormat;
                if (format == null && !string.IsNullOrWhiteSpace(textVariableTextBox.Text))
                {
                    format = TextFormat.DefaultTextContentFormat;
                }

                if (format != null)
                {
                    format.VariableName = textVariableTextBox.Text;
                }

                return format;
            }
            set
            {
                // CheckTextFormat then refreshes the summary box and, when the new format names a
                // variable, the variable box.
                _textFormat = value;
                CheckTextFormat();
            }
        }
        
        public EffectData? EffectData
        {
            get { return _effectData; }
            set
            {
                // Refreshes the read-only summary through CheckEffectData.
                _effectData = value;
                CheckEffectData();
            }
        }

        /// <summary>
        /// Must be called after <see cref="_allowedContentTypes"/> or <see cref="_allowAllContent"/> are changed.
        /// </summary>
        protected void UpdateAllowedContentTypes()
        {
            if (_allowAllContent)
            {
                contentTypesTextBox.Text = ALL_CONTENT_TYPES;
            }
            else
            {
                // Each type becomes its media-type name, joined with CONTENT_TYPE_SEPARATOR and no
                // spaces; two types give "A,B".
                List<string> names = _allowedContentTypes.ConvertAll(
                    t => ContentDescriptor.MediaType(t));

                contentTypesTextBox.Text = string.Join(CONTENT_TYPE_SEPARATOR, names);
            }

            CheckValidity();
        }

        public ScheduledFormatTemplateRegion? ScheduledRegion
        {
            get { return _scheduledRegion; }
            set
            {
                _scheduledRegion = value;
                // Setting null hides the controls but leaves already loaded behaviors in the list.
                bool isScheduled = _scheduledRegion != null;
                if (isScheduled)
                {
                    // Reloads the behaviors from the scheduled region through the cloning setter.
                    InteractiveBehaviors = _scheduledRegion.ClickBehaviors;
                }

                interactivityButton.Visible = interactivityClearButton.Visible = isScheduled;
                interactivityTextBox.Visible = isScheduled;
                interactivityLabel.Visible = isScheduled;
            }
        }

        private void UpdateInteractivityTextBox()
        {
            string text = @"<none>";
            if (_interactiveBehaviors is { Count: > 0 })
            {
                var builder = new System.Text.StringBuilder();
                bool first = true;
                foreach (var behavior in _interactiveBehaviors)
                {
                    if (first) 
                        first = false;
                    else 
                        builder.Append(@"; ");

                    // Entries are separated by "; ", so two behaviors render as "first; second".
                    builder.Append(behavior.ToString(_context.DataHelper));
                }

                text = builder.ToString();
            }

            interactivityTextBox.Text = text;
        }

        public void Read(FormatTemplateRegion region)
        {
            // Kept for the scheduled-occurrence lookup in ContentTypesButton_Click.
            _region = region;
            nameTextBox.Text = region.Name;
            locationTextBox.Text = UiUtil.PointToText(region.Location);
            sizeTextBox.Text = Util.Forms.SizeToText(region.Size);
            System.Drawing.Color backColor = region.BackColor;
            // Opacity below 255 is folded into the color's alpha, except for Transparent. Example:
            // Opacity 128 with opaque red gives ARGB(128,255,0,0); Write later stores that color
            // with Opacity 255, so the translucency travels in the alpha.
            if (region.Opacity < 255 && backColor != System.Drawing.Color.Transparent)
            {
                backColor = System.Drawing.Color.FromArgb(region.Opacity,
                    backColor);
            }

            Color = backColor;

            if (region.Border == null)
            {
                borderCheckBox.Checked = false;
                borderShapePropertiesControl.Reset();
            }
            else
            {
                // Cloned so that populating the controls cannot change the region before Write.
                var border = (FormatTemplateRegionBorder) region.Border.Clone();
                // A stored zero-thickness border leaves the box unchecked but still feeds its
                // shape to the shape control.
                borderCheckBox.Checked = border.Thickness > 0;
                if (borderCheckBox.Checked)
                {
                    borderPropertiesControl.Border = border;
                }
                borderShapePropertiesControl.PopulateFromBorder(border);
            }

            // Called explicitly because CheckedChanged fires only when the checked value actually
            // changes.
            CheckBorderCheckBoxChecked();

            // A missing background URL is shown as a fresh, empty URL using CopyFile deployment.
            backgroundUrlControl.DynamicUrl = region.BackgroundUrl ?? new DynamicUrl(DeploymentBehavior.CopyFile);
            _allowAllContent = region.AllowAllContent;
            _allowedContentTypes.Clear();
            // The region's type list is copied only when content is restricted; otherwise the list
            // stays empty.
            if (!_allowAllContent)
            {
                _allowedContentTypes.AddRange(region.AllowedContentTypes);
            }

            UpdateAllowedContentTypes();
            // Clones go through the setters, so the summary boxes and the variable box refresh as
            // well.
            TextFormat = region.TextFormat == null ? null : (TextFormat)region.TextFormat.Clone();
            EffectData = region.EffectData == null ? null : (EffectData)region.EffectData.Clone();
            scrollTextCheckBox.Checked = region.ScrollsText;
            CheckPlayAsSeparateProcessEnabled();
            ReadAccessControlList(region);
            if (ScheduledRegion != null)
            {
                InteractiveBehaviors = ScheduledRegion.ClickBehaviors;
            }

            // The stored enum value is used directly as the combo box index.
            scrollBehaviorComboBox.SelectedIndex = (int)region.ScrollBehavior;
            spanRegionTextBox.Text = region.SpanRegionName;
            // While the checkbox is disabled, the region's flag is not loaded and the box keeps
            // its current state.
            if (playAsSeparateProcessCheckBox.Enabled)
            {
                playAsSeparateProcessCheckBox.Checked = region.PlayAsSeparateProcess;
            }

            // As with the background, a null RSS transform URL becomes a fresh CopyFile URL.
            _rssTransformControl.DynamicUrl = region.RssTransformUrl ?? new DynamicUrl(DeploymentBehavior.CopyFile);

            variablesPropertiesControl.Read(region, _dataHelper);

            labelTextBox.Text = region.Label;
        }

        public void Write(FormatTemplateRegion region, Services.IDataProviderHelper provider)
        {
            region.Name = nameTextBox.Text;
            region.Location = UiUtil.PointFromText(locationTextBox.Text, null);
            region.Size = Util.Forms.SizeFromText(sizeTextBox.Text, null);
            region.BackColor = Color;
            // Opacity is reset because Read moved it into Color's alpha channel.
            region.Opacity = 255;
            FormatTemplateRegionBorder? border;
            // Three cases: checked uses the border control's border; unchecked and rectangular
            // stores no border; unchecked and non-rectangular stores a zero-thickness border that
            // still carries the shape.
            if (borderCheckBox.Checked)
            {
                border = borderPropertiesControl.Border;
            }
            else if (borderShapePropertiesControl.IsRectangular) 
            {
                border = null;
            } 
            else
            {
                border = new FormatTemplateRegionBorder {Thickness = 0};
            }
            // The shape settings are written onto every non-null border, including the
            // zero-thickness one.
            if (border != null)
            {
                borderShapePropertiesControl.WriteToBorder(border);
            }
            region.Border = border;
            region.BackgroundUrl = backgroundUrlControl.DynamicUrl;
            region.AllowAllContent = _allowAllContent;
            region.AllowedContentTypes = _allowedContentTypes;
            // Uses the property getter, so the variable name is included; the clone keeps the
            // region from sharing the dialog's instance.
            region.TextFormat =
                TextFormat == null ? null : (TextFormat)TextFormat.Clone();
            region.EffectData =
                EffectData == null ? null : (EffectData)EffectData.Clone();
            region.ScrollsText = ScrollChecked;
            WriteAccessControlList(region, provider);
            if (ScheduledRegion != null)
            {
                // Click behaviors are stored on the scheduled region, not on the region passed in.
                ScheduledRegion.ClickBehaviors = InteractiveBehaviors;
            }
            region.ScrollBehavior = (TextScrollBehavior)scrollBehaviorComboBox.SelectedIndex;
            region.SpanRegionName = spanRegionTextBox.Text;
            // A disabled checkbox always writes false, whatever its checked state.
            region.PlayAsSeparateProcess = playAsSeparateProcessCheckBox.Enabled ? playAsSeparateProcessCheckBox.Checked : false;
            region.RssTransformUrl = _rssTransformControl.DynamicUrl;
            variablesPropertiesControl.Write(region);
            region.Label = labelTextBox.Text;
        }

        public bool ScrollChecked
        {
            get { return scrollTextCheckBox.Checked; }
        }

        private void ContentTypesButton_Click(object sender, System.EventArgs e)
        {
            // Seeds the selection dialog with every known type when all content is currently
            // allowed.
            using (var dialog = new ContentTypeSelectionDialog
            {
                UsedTypes = _allowAllContent ? ContentDescriptor.AllTypes : _allowedContentTypes,
            })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    _allowedContentTypes.Clear();
                    _allowedContentTypes.AddRange(dialog.UsedTypes);
                    // Allow-all is switched on when the dialog reports no types left unselected.
                    _allowAllContent = dialog.AvailableTypes.Count == 0;
                    UpdateAllowedContentTypes();
                    // Every scheduled item of the region is checked against the new list; the
                    // first item whose type is no longer allowed shows one warning, and both loops
                    // stop.
                    var occurrences =
                        _dataHelper.FindScheduledOccurrences(_region);
                    bool foundTemplate = false;
                    foreach (var occurrence in occurrences)
                    {
                        foreach (ScheduledContent item in occurrence.Nodes)
                        {
                            if (!_allowedContentTypes.Contains(item.ContentType))
                            {
                                MessageBox.Show(this,
                                    @"This change will prevent adding new instances of a content type currently scheduled in this region. Currently scheduled instances of this content type will be unaffected.",
                                    @"Warning");
                                foundTemplate = true;
                                break;
                            }
                        }

                        if (foundTemplate)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the text format editor with the current format, which includes the variable name,
        /// or with the default format when none is set.
        /// </summary>
        private void TextFormatButton_Click(object sender, System.EventArgs e)
        {
            var textFormatDialog = new Forms.TextFormatDialog(new UISettings(this._context, new UserSettings(), MainFormControllerHost.HostedController, new UI.LiveData.ListBehaviorControlFactory()), new DialogFactory()) {
                TextFormat = TextFormat
                            ?? TextFormat.DefaultTextContentFormat,
            };
            using (var dialog = textFormatDialog)
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // The returned format goes through the setter, which refreshes the summary and
                    // the variable box.
                    TextFormat = dialog.TextFormat;
                }
            }
        }

        private void TextFormatClearButtton_Click(object sender, System.EventArgs e)
        {
            // The variable box is not cleared, so if it still holds text, the getter will return
            // the default format again.
            TextFormat = null;
        }

        private void CheckTextFormat()
        {
            textFormatTextBox.Text = _textFormat == null
                ? @"<none>"
                : _textFormat.ToString();
            // A blank variable name in the format leaves the variable box as it is.
            if (_textFormat != null && !string.IsNullOrWhiteSpace(_textFormat.VariableName))
            {
                textVariableTextBox.Text = _textFormat.VariableName;
            }
        }

        private void EffectButton_Click(object sender, System.EventArgs e)
        {
            // The current name and attributes, or null when there is no effect, seed the effect
            // dialog.
            if (DialogHelper.ShowEffectDialog(_effectData?.Name, _effectData?.Attributes, this, out var name, out var attributes))
            {
                // An empty effect name from the dialog means no effect at all.
                EffectData = string.IsNullOrEmpty(name)
                    ? null
                    : new EffectData
                    {
                        Name = name,
                        Attributes = attributes,
                    };
            }
        }

        private void CheckEffectData()
        {
            effectTextBox.Text = _effectData == null
                ? @"<none>"
                : _effectData.ToString();
        }

        private void EffectClearButton_Click(object sender, System.EventArgs e)
        {
            EffectData = null;
        }

        private void InteractivityButton_Click(object sender, System.EventArgs e)
        {
            // The trigger editor is limited to interactivity events; FindParentTemplate is called
            // on ScheduledRegion, which the hidden button keeps non-null.
            using (var dialog = new TriggerPropertiesDialog(_context, new UI.LiveData.ListBehaviorControlFactory())
            {
                AllowedEventTypes = [ TriggerEventType.Interactivity ],
                ScheduledItem =
                ScheduledRegion.FindParentTemplate(),
                Triggers = InteractiveTriggers,
            })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    InteractiveTriggers = dialog.Triggers;
                }
            }
        }

        /// <summary>
        /// The getter wraps each behavior as an interactive trigger for the trigger editor. The
        /// setter keeps only triggers whose event is an InteractiveTriggerEvent and unwraps their
        /// behaviors, which the cloning setter then copies.
        /// </summary>
        private IEnumerable<TriggeredBehavior> InteractiveTriggers {
            get => InteractiveBehaviors
                .Select(behavior => TriggeredBehavior.CreateInteractive(behavior))
                .ToList();
            set =>
                    InteractiveBehaviors = value
                       .Where(trig => trig.Event is InteractiveTriggerEvent)
                       .Select(trig => trig.Behavior);
         }

        private void InteractivityClearButton_Click(object sender, System.EventArgs e)
        {
            InteractiveBehaviors = null;
        }

        #region Color

        /// <summary>
        /// May carry a partial alpha taken from the region's opacity; Transparent or zero alpha
        /// means no background color.
        /// </summary>
        private System.Drawing.Color _color;
        /// <summary>
        /// Stops ColorBox_TextChanged from re-parsing the text while the Color setter writes its
        /// formatted value.
        /// </summary>
        private bool _colorBoxUpdatingProgrammatically;

        public System.Drawing.Color Color
        {
            get { return _color; }
            set
            {
                _color = value;
                _colorBoxUpdatingProgrammatically = true;
                colorBox.Text = Util.Forms.ColorToText(_color);
                _colorBoxUpdatingProgrammatically = false;
                UpdateColorBoxBackColor();
            }
        }

        /// <summary>
        /// Picks the swatch shown behind the color text and the matching text color.
        /// </summary>
        private void UpdateColorBoxBackColor()
        {
            System.Drawing.Color backColor;
            // A transparent or zero-alpha color shows the tab page's background, or the form's
            // background when the tab page is itself transparent.
            if (_color == System.Drawing.Color.Transparent || _color.A < 1)
            {
                backColor =
                    generalTabPage.BackColor == System.Drawing.Color.Transparent
                        ? this.BackColor
                        : generalTabPage.BackColor;
                colorBox.ForeColor = System.Drawing.SystemColors.ControlText;
            }
            else
            {
                backColor = _color;
                colorBox.ForeColor = UiUtil.InverseColor(_color);
            }
            // The swatch is forced opaque, so ARGB(128,255,0,0) shows as solid red, while the
            // border control receives the color with its alpha unchanged.
            colorBox.BackColor = System.Drawing.Color.FromArgb(255, backColor);
            borderPropertiesControl.LineBackColor = backColor;
        }

        private void BrowseColorButton_Click(object sender, System.EventArgs e)
        {
            // A result without a value leaves the current color as it is.
            var result = UiUtil.ShowColorDialog(this, Color, new UserSettings(),
                @"Background Color");
            if (result.HasValue)
            {
                Color = result.Value;
            }
        }

        private void ClearColorButton_Click(object sender, System.EventArgs e)
        {
            // Write stores this as the region's BackColor, meaning no background color.
            Color = System.Drawing.Color.Transparent;
        }

        #endregion Color
        #region Border

        private void BorderCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            CheckBorderCheckBoxChecked();
        }

        private void CheckBorderCheckBoxChecked()
        {
            // Border details are editable only while a border is switched on; the shape control
            // stays enabled either way.
            borderPropertiesControl.Enabled = borderCheckBox.Checked;
        }

        private void CheckPlayAsSeparateProcessEnabled()
        {
        }
        #endregion Border

        #region Security

        private void SetSecurityTabPageVisible(bool value)
        {
            if (value)
            {
                // Checking first keeps the page from being added twice.
                if (!tabControl.TabPages.Contains(securityTabPage))
                {
                    tabControl.TabPages.Add(securityTabPage);
                }
            }
            else
            {
                tabControl.TabPages.Remove(securityTabPage);
            }
        }

        /// <summary>
        /// Null unless an editor was built, which also tells WriteAccessControlList to skip saving.
        /// </summary>
        private AccessControlListEditor? _aclEditor;

        public void ReadAccessControlList(FormatTemplateRegion? region)
        {
            // The editor is built only when the data helper is secured and the user is an
            // administrator; otherwise the security tab is removed.
            if (_context.DataHelper.IsSecured && _context.DataHelper.IsAdministrator)
            {
                _aclEditor = new AccessControlListEditor(_context)
                {
                    Name = @"_aclEditor",
                    AvailableOperations = OperationDescriptor.OperationsForEntity(region)
                };
                // Falls back to a new, empty list for the region when no effective ACL is found;
                // the inherited ACL is shown separately.
                AccessControlList acl = PermissionsManager.EffectiveAccessControlList(region, _context.DataHelper) ??
                                      new AccessControlList(region);
                _aclEditor.InheritedAccessControlList = PermissionsManager.EffectiveInheritedAccessControlList(region, _context.DataHelper);
                _aclEditor.AccessControlList = acl;
                _aclEditor.Dock = System.Windows.Forms.DockStyle.Fill;
                securityTabPage.Controls.Add(_aclEditor);
            }
            else
            {
                _aclEditor = null;
            }

            SetSecurityTabPageVisible(_aclEditor != null);
        }

        public void WriteAccessControlList(FormatTemplateRegion region, Services.IDataProviderHelper provider)
        {
            if (_aclEditor != null)
            {
                // Saves the edited ACL through the provider passed to Write, not through the
                // context's data helper.
                provider.SetAclForEntity(region, _aclEditor.AccessControlList);
            }
        }

        #endregion Security

        #region Border

        private void BorderShapePropertiesControl_StateChanged(object sender, System.EventArgs e)
        {
            CheckValidity();
        }

        #endregion Border

        #region EventHandlers

        /// <summary>
        /// Parses free-typed color text straight into _color; the text itself is left as typed.
        /// </summary>
        private void ColorBox_TextChanged(object sender, System.EventArgs e)
        {
            if (_colorBoxUpdatingProgrammatically)
            {
                return;
            }

            bool success = false;
            string text = colorBox.Text;
            // Blank text means no background color.
            if (string.IsNullOrWhiteSpace(text))
            {
                _color = System.Drawing.Color.Transparent;
                UpdateColorBoxBackColor();
                return;
            }

            string hex = text;
            if (hex.StartsWith("#"))
            {
                hex = hex.Substring(1);
            }

            // The stripped text must consist only of hex digits; a leading "#" is then restored
            // before parsing, so "ff0000" and "#ff0000" parse the same way.
            if (Regex.IsMatch(hex, @"\A\b[0-9a-fA-F]+\b\Z"))
            {
                try
                {
                    if (!text.StartsWith("#"))
                    {
                        text = "#" + text;
                    }

                    // Any exception from the hex parse is swallowed and handled by the named-color
                    // fallback below.
                    _color = Util.Forms.ColorFromText(text);
                    UpdateColorBoxBackColor();
                    success = true;
                }
                catch
                {
                }
            }

            if (!success)
            {
                // Anything else is read as a color name; an unknown name gives a color with zero
                // alpha, which the swatch shows as no color.
                _color = System.Drawing.Color.FromName(text);
                UpdateColorBoxBackColor();
            }
        }

        private void RssTransformControl_StateChanged(object sender, System.EventArgs e)
        {
            CheckValidity();
        }

        private void ScrollTextCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            CheckPlayAsSeparateProcessEnabled();
        }

        private void BackgroundUrlControl_StateChanged(object sender, System.EventArgs e)
        {
            CheckValidity();
        }

        #endregion EventHandlers

        /// <summary>
        /// Disposes the designer component container when one exists, then lets the base form
        /// release the controls.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Designer

        private System.ComponentModel.IContainer components;
        private Button cancelButton;
        private Button okButton;
        private TabControl tabControl;
        private TabPage generalTabPage;
        private TextBox nameTextBox;
        private Label nameLabel;
        private Label locationLabel;
        private TextBox locationTextBox;
        private Label sizeLabel;
        private TextBox sizeTextBox;
        /// <summary>
        /// Read-only; its text comes only from UpdateAllowedContentTypes.
        /// </summary>
        private TextBox contentTypesTextBox;
        private CheckBox scrollTextCheckBox;
        private Label contentTypesLabel;
        private Button contentTypesButton;
        private Button textFormatClearButtton;
        private Button textFormatButton;
        private TextBox textFormatTextBox;
        private Label textFormatLabel;
        private Button interactivityButton;
        private TextBox interactivityTextBox;
        private Label interactivityLabel;
        private Button interactivityClearButton;
        private Button browseColorButton;
        /// <summary>
        /// Editable; every change is parsed by ColorBox_TextChanged unless the Color setter is
        /// writing.
        /// </summary>
        private TextBox colorBox;
        private Label colorLabel;
        private Button clearColorButton;
        private BorderPropertiesControl borderPropertiesControl;
        private CheckBox borderCheckBox;
        /// <summary>
        /// Removed from or added back to the tab control at runtime by SetSecurityTabPageVisible.
        /// </summary>
        private TabPage securityTabPage;
        private Label opacityLabel;
        private CheckBox playAsSeparateProcessCheckBox;
        /// <summary>
        /// Drop-down list style, so only the three items from InitializeScrollBehaviorComboBox can
        /// be chosen.
        /// </summary>
        private ComboBox scrollBehaviorComboBox;
        private TextBox spanRegionTextBox;
        private Label spanRegionLabel;
        private TextBox textVariableTextBox;
        private Label textVariableLabel;
        private Button effectButton;
        private TextBox effectTextBox;
        private Label effectLabel;
        private Label borderShapeLabel;
        private BorderShapePropertiesControl borderShapePropertiesControl;
        private Button effectClearButton;
        private UrlBasedPropertiesControl _rssTransformControl;
        private VariablesPropertiesControl variablesPropertiesControl;
        private UrlBasedPropertiesControl backgroundUrlControl;
        private TextBox labelTextBox;
        private Label labelLabel;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
        private TableLayoutPanel tableLayoutPanel3;
        private TableLayoutPanel tableLayoutPanel4;
        private TableLayoutPanel tableLayoutPanel5;

        /// <summary>
        /// Creates and lays out every control and attaches the TextChanged, CheckedChanged,
        /// StateChanged and Click handlers above. Both tab pages are added here; the OK and Cancel
        /// buttons close the form through their DialogResult values.
        /// </summary>
        private void InitializeComponent()
        {
            cancelButton = new Button();
            okButton = new Button();
            tabControl = new TabControl();
            generalTabPage = new TabPage();
            labelTextBox = new TextBox();
            labelLabel = new Label();
            backgroundUrlControl = new UrlBasedPropertiesControl();
            variablesPropertiesControl = new VariablesPropertiesControl();
            _rssTransformControl = new UrlBasedPropertiesControl();
            borderShapeLabel = new Label();
            borderShapePropertiesControl = new BorderShapePropertiesControl();
            effectLabel = new Label();
            textVariableTextBox = new TextBox();
            textVariableLabel = new Label();
            spanRegionTextBox = new TextBox();
            spanRegionLabel = new Label();
            scrollBehaviorComboBox = new ComboBox();
            playAsSeparateProcessCheckBox = new CheckBox();
            opacityLabel = new Label();
            borderPropertiesControl = new BorderPropertiesControl();
            borderCheckBox = new CheckBox();
            colorLabel = new Label();
            interactivityLabel = new Label();
            textFormatLabel = new Label();
            nameTextBox = new TextBox();
            nameLabel = new Label();
            locationLabel = new Label();
            locationTextBox = new TextBox();
            sizeLabel = new Label();
            sizeTextBox = new TextBox();
            scrollTextCheckBox = new CheckBox();
            contentTypesLabel = new Label();
            tableLayoutPanel1 = new TableLayoutPanel();
            colorBox = new TextBox();
            browseColorButton = new Button();
            clearColorButton = new Button();
            tableLayoutPanel2 = new TableLayoutPanel();
            contentTypesTextBox = new TextBox();
            contentTypesButton = new Button();
            tableLayoutPanel3 = new TableLayoutPanel();
            textFormatTextBox = new TextBox();
            textFormatButton = new Button();
            textFormatClearButtton = new Button();
            tableLayoutPanel4 = new TableLayoutPanel();
            effectTextBox = new TextBox();
            effectButton = new Button();
            effectClearButton = new Button();
            tableLayoutPanel5 = new TableLayoutPanel();
            interactivityTextBox = new TextBox();
            interactivityButton = new Button();
            interactivityClearButton = new Button();
            securityTabPage = new TabPage();
            tabControl.SuspendLayout();
            generalTabPage.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            tableLayoutPanel2.SuspendLayout();
            tableLayoutPanel3.SuspendLayout();
            tableLayoutPanel4.SuspendLayout();
            tableLayoutPanel5.SuspendLayout();
            SuspendLayout();
            // 
            // cancelButton
            // 
            cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new System.Drawing.Point(392, 633);
            cancelButton.Margin = new Padding(4, 3, 4, 3);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(88, 27);
            cancelButton.TabIndex = 2;
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new System.Drawing.Point(298, 633);
            okButton.Margin = new Padding(4, 3, 4, 3);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(88, 27);
            okButton.TabIndex = 1;
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            // 
            // tabControl
            // 
            tabControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tabControl.Controls.Add(generalTabPage);
            tabControl.Controls.Add(securityTabPage);
            tabControl.Location = new System.Drawing.Point(15, 14);
            tabControl.Margin = new Padding(4, 3, 4, 3);
            tabControl.Name = "tabControl";
            tabControl.SelectedIndex = 0;
            tabControl.Size = new System.Drawing.Size(464, 613);
            tabControl.TabIndex = 0;
            // 
            // generalTabPage
            // 
            generalTabPage.Controls.Add(labelTextBox);
            generalTabPage.Controls.Add(labelLabel);
            generalTabPage.Controls.Add(backgroundUrlControl);
            generalTabPage.Controls.Add(variablesPropertiesControl);
            generalTabPage.Controls.Add(_rssTransformControl);
            generalTabPage.Controls.Add(borderShapeLabel);
            generalTabPage.Controls.Add(borderShapePropertiesControl);
            generalTabPage.Controls.Add(effectLabel);
            generalTabPage.Controls.Add(textVariableTextBox);
            generalTabPage.Controls.Add(textVariableLabel);
            generalTabPage.Controls.Add(spanRegionTextBox);
            generalTabPage.Controls.Add(spanRegionLabel);
            generalTabPage.Controls.Add(scrollBehaviorComboBox);
            generalTabPage.Controls.Add(playAsSeparateProcessCheckBox);
            generalTabPage.Controls.Add(opacityLabel);
            generalTabPage.Controls.Add(borderPropertiesControl);
            generalTabPage.Controls.Add(borderCheckBox);
            generalTabPage.Controls.Add(colorLabel);
            generalTabPage.Controls.Add(interactivityLabel);
            generalTabPage.Controls.Add(textFormatLabel);
            generalTabPage.Controls.Add(nameTextBox);
            generalTabPage.Controls.Add(nameLabel);
            generalTabPage.Controls.Add(locationLabel);
            generalTabPage.Controls.Add(locationTextBox);
            generalTabPage.Controls.Add(sizeLabel);
            generalTabPage.Controls.Add(sizeTextBox);
            generalTabPage.Controls.Add(scrollTextCheckBox);
            generalTabPage.Controls.Add(contentTypesLabel);
            generalTabPage.Controls.Add(tableLayoutPanel1);
            generalTabPage.Controls.Add(tableLayoutPanel2);
            generalTabPage.Controls.Add(tableLayoutPanel3);
            generalTabPage.Controls.Add(tableLayoutPanel4);
            generalTabPage.Controls.Add(tableLayoutPanel5);
            generalTabPage.Location = new System.Drawing.Point(4, 24);
            generalTabPage.Margin = new Padding(4, 3, 4, 3);
            generalTabPage.Name = "generalTabPage";
            generalTabPage.Padding = new Padding(4, 3, 4, 3);
            generalTabPage.Size = new System.Drawing.Size(456, 585);
            generalTabPage.TabIndex = 0;
            generalTabPage.Text = "General";
            generalTabPage.UseVisualStyleBackColor = true;
            // 
            // labelTextBox
            // 
            labelTextBox.Location = new System.Drawing.Point(169, 37);
            labelTextBox.Margin = new Padding(4, 3, 4, 3);
            labelTextBox.MaxLength = 50;
            labelTextBox.Name = "labelTextBox";
            labelTextBox.Size = new System.Drawing.Size(272, 23);
            labelTextBox.TabIndex = 3;
            // 
            // labelLabel
            // 
            labelLabel.AutoSize = true;
            labelLabel.Location = new System.Drawing.Point(10, 40);
            labelLabel.Margin = new Padding(4, 0, 4, 0);
            labelLabel.Name = "labelLabel";
            labelLabel.Size = new System.Drawing.Size(38, 15);
            labelLabel.TabIndex = 2;
            labelLabel.Text = "&Label:";
            // 
            // backgroundUrlControl
            // 
            backgroundUrlControl.CanBeEmpty = true;
            backgroundUrlControl.CanBrowseContent = true;
            backgroundUrlControl.CanClear = true;
            backgroundUrlControl.DynamicUrlDialogCaption = "Select Background Media";
            backgroundUrlControl.FileDialogFilter = "";
            backgroundUrlControl.IsReadOnly = false;
            backgroundUrlControl.Location = new System.Drawing.Point(7, 212);
            backgroundUrlControl.Margin = new Padding(5, 3, 5, 3);
            backgroundUrlControl.Name = "backgroundUrlControl";
            backgroundUrlControl.Size = new System.Drawing.Size(434, 32);
            backgroundUrlControl.TabIndex = 16;
            backgroundUrlControl.TitleText = "Bac&kground:";
            backgroundUrlControl.StateChanged += BackgroundUrlControl_StateChanged;
            // 
            // variablesPropertiesControl
            // 
            variablesPropertiesControl.IsReadOnly = false;
            variablesPropertiesControl.Location = new System.Drawing.Point(7, 516);
            variablesPropertiesControl.Margin = new Padding(5, 3, 5, 3);
            variablesPropertiesControl.Name = "variablesPropertiesControl";
            variablesPropertiesControl.Size = new System.Drawing.Size(441, 27);
            variablesPropertiesControl.TabIndex = 39;
            // 
            // _rssTransformControl
            // 
            _rssTransformControl.CanBeEmpty = true;
            _rssTransformControl.CanClear = true;
            _rssTransformControl.DynamicUrlDialogCaption = null;
            _rssTransformControl.FileDialogFilter = "";
            _rssTransformControl.IsReadOnly = false;
            _rssTransformControl.Location = new System.Drawing.Point(7, 482);
            _rssTransformControl.Margin = new Padding(5, 3, 5, 3);
            _rssTransformControl.Name = "_rssTransformControl";
            _rssTransformControl.Size = new System.Drawing.Size(434, 32);
            _rssTransformControl.TabIndex = 38;
            _rssTransformControl.TitleText = "RSS trans&form:";
            _rssTransformControl.StateChanged += RssTransformControl_StateChanged;
            // 
            // borderShapeLabel
            // 
            borderShapeLabel.AutoSize = true;
            borderShapeLabel.Location = new System.Drawing.Point(10, 187);
            borderShapeLabel.Margin = new Padding(4, 0, 4, 0);
            borderShapeLabel.Name = "borderShapeLabel";
            borderShapeLabel.Size = new System.Drawing.Size(42, 15);
            borderShapeLabel.TabIndex = 14;
            borderShapeLabel.Text = "S&hape:";
            // 
            // borderShapePropertiesControl
            // 
            borderShapePropertiesControl.Location = new System.Drawing.Point(169, 182);
            borderShapePropertiesControl.Margin = new Padding(2);
            borderShapePropertiesControl.Name = "borderShapePropertiesControl";
            borderShapePropertiesControl.Size = new System.Drawing.Size(226, 24);
            borderShapePropertiesControl.TabIndex = 15;
            borderShapePropertiesControl.StateChanged += BorderShapePropertiesControl_StateChanged;
            // 
            // effectLabel
            // 
            effectLabel.AutoSize = true;
            effectLabel.Location = new System.Drawing.Point(10, 395);
            effectLabel.Margin = new Padding(4, 0, 4, 0);
            effectLabel.Name = "effectLabel";
            effectLabel.Size = new System.Drawing.Size(40, 15);
            effectLabel.TabIndex = 28;
            effectLabel.Text = "&Effect:";
            // 
            // textVariableTextBox
            // 
            textVariableTextBox.Location = new System.Drawing.Point(169, 303);
            textVariableTextBox.Margin = new Padding(4, 3, 4, 3);
            textVariableTextBox.MaxLength = 50;
            textVariableTextBox.Name = "textVariableTextBox";
            textVariableTextBox.Size = new System.Drawing.Size(272, 23);
            textVariableTextBox.TabIndex = 25;
            // 
            // textVariableLabel
            // 
            textVariableLabel.AutoSize = true;
            textVariableLabel.Location = new System.Drawing.Point(10, 307);
            textVariableLabel.Margin = new Padding(4, 0, 4, 0);
            textVariableLabel.Name = "textVariableLabel";
            textVariableLabel.Size = new System.Drawing.Size(75, 15);
            textVariableLabel.TabIndex = 24;
            textVariableLabel.Text = "Text &variable:";
            // 
            // spanRegionTextBox
            // 
            spanRegionTextBox.Location = new System.Drawing.Point(169, 452);
            spanRegionTextBox.Margin = new Padding(4, 3, 4, 3);
            spanRegionTextBox.Name = "spanRegionTextBox";
            spanRegionTextBox.Size = new System.Drawing.Size(272, 23);
            spanRegionTextBox.TabIndex = 37;
            // 
            // spanRegionLabel
            // 
            spanRegionLabel.AutoSize = true;
            spanRegionLabel.Location = new System.Drawing.Point(10, 459);
            spanRegionLabel.Margin = new Padding(4, 0, 4, 0);
            spanRegionLabel.Name = "spanRegionLabel";
            spanRegionLabel.Size = new System.Drawing.Size(73, 15);
            spanRegionLabel.TabIndex = 36;
            spanRegionLabel.Text = "Sp&an region:";
            // 
            // scrollBehaviorComboBox
            // 
            scrollBehaviorComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            scrollBehaviorComboBox.FormattingEnabled = true;
            scrollBehaviorComboBox.Location = new System.Drawing.Point(169, 360);
            scrollBehaviorComboBox.Margin = new Padding(4, 3, 4, 3);
            scrollBehaviorComboBox.Name = "scrollBehaviorComboBox";
            scrollBehaviorComboBox.Size = new System.Drawing.Size(272, 23);
            scrollBehaviorComboBox.TabIndex = 27;
            // 
            // playAsSeparateProcessCheckBox
            // 
            playAsSeparateProcessCheckBox.AutoSize = true;
            playAsSeparateProcessCheckBox.Location = new System.Drawing.Point(169, 546);
            playAsSeparateProcessCheckBox.Margin = new Padding(4, 3, 4, 3);
            playAsSeparateProcessCheckBox.Name = "playAsSeparateProcessCheckBox";
            playAsSeparateProcessCheckBox.Size = new System.Drawing.Size(152, 19);
            playAsSeparateProcessCheckBox.TabIndex = 40;
            playAsSeparateProcessCheckBox.Text = "&Play as separate process";
            playAsSeparateProcessCheckBox.UseVisualStyleBackColor = true;
            // 
            // opacityLabel
            // 
            opacityLabel.AutoSize = true;
            opacityLabel.Location = new System.Drawing.Point(10, 127);
            opacityLabel.Margin = new Padding(4, 0, 4, 0);
            opacityLabel.Name = "opacityLabel";
            opacityLabel.Size = new System.Drawing.Size(0, 15);
            opacityLabel.TabIndex = 8;
            // 
            // borderPropertiesControl
            // 
            borderPropertiesControl.Location = new System.Drawing.Point(169, 155);
            borderPropertiesControl.Margin = new Padding(2);
            borderPropertiesControl.Name = "borderPropertiesControl";
            borderPropertiesControl.Size = new System.Drawing.Size(274, 23);
            borderPropertiesControl.TabIndex = 13;
            // 
            // borderCheckBox
            // 
            borderCheckBox.AutoSize = true;
            borderCheckBox.Location = new System.Drawing.Point(10, 157);
            borderCheckBox.Margin = new Padding(4, 3, 4, 3);
            borderCheckBox.Name = "borderCheckBox";
            borderCheckBox.Size = new System.Drawing.Size(61, 19);
            borderCheckBox.TabIndex = 12;
            borderCheckBox.Text = "&Border";
            borderCheckBox.UseVisualStyleBackColor = true;
            borderCheckBox.CheckedChanged += BorderCheckBox_CheckedChanged;
            // 
            // colorLabel
            // 
            colorLabel.AutoSize = true;
            colorLabel.Location = new System.Drawing.Point(10, 128);
            colorLabel.Margin = new Padding(4, 0, 4, 0);
            colorLabel.Name = "colorLabel";
            colorLabel.Size = new System.Drawing.Size(39, 15);
            colorLabel.TabIndex = 6;
            colorLabel.Text = "&Color:";
            // 
            // interactivityLabel
            // 
            interactivityLabel.AutoSize = true;
            interactivityLabel.Location = new System.Drawing.Point(10, 426);
            interactivityLabel.Margin = new Padding(4, 0, 4, 0);
            interactivityLabel.Name = "interactivityLabel";
            interactivityLabel.Size = new System.Drawing.Size(72, 15);
            interactivityLabel.TabIndex = 32;
            interactivityLabel.Text = "&Interactivity:";
            // 
            // textFormatLabel
            // 
            textFormatLabel.AutoSize = true;
            textFormatLabel.Location = new System.Drawing.Point(10, 278);
            textFormatLabel.Margin = new Padding(4, 0, 4, 0);
            textFormatLabel.Name = "textFormatLabel";
            textFormatLabel.Size = new System.Drawing.Size(70, 15);
            textFormatLabel.TabIndex = 20;
            textFormatLabel.Text = "Te&xt format:";
            // 
            // nameTextBox
            // 
            nameTextBox.Location = new System.Drawing.Point(169, 7);
            nameTextBox.Margin = new Padding(4, 3, 4, 3);
            nameTextBox.MaxLength = 128;
            nameTextBox.Name = "nameTextBox";
            nameTextBox.Size = new System.Drawing.Size(272, 23);
            nameTextBox.TabIndex = 1;
            nameTextBox.TextChanged += NameTextBox_TextChanged;
            // 
            // nameLabel
            // 
            nameLabel.AutoSize = true;
            nameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            nameLabel.Location = new System.Drawing.Point(10, 10);
            nameLabel.Margin = new Padding(4, 0, 4, 0);
            nameLabel.Name = "nameLabel";
            nameLabel.Size = new System.Drawing.Size(48, 13);
            nameLabel.TabIndex = 0;
            nameLabel.Text = "&Name*:";
            // 
            // locationLabel
            // 
            locationLabel.AutoSize = true;
            locationLabel.Location = new System.Drawing.Point(10, 70);
            locationLabel.Margin = new Padding(4, 0, 4, 0);
            locationLabel.Name = "locationLabel";
            locationLabel.Size = new System.Drawing.Size(56, 15);
            locationLabel.TabIndex = 4;
            locationLabel.Text = "&Location:";
            // 
            // locationTextBox
            // 
            locationTextBox.Location = new System.Drawing.Point(169, 67);
            locationTextBox.Margin = new Padding(4, 3, 4, 3);
            locationTextBox.Name = "locationTextBox";
            locationTextBox.Size = new System.Drawing.Size(272, 23);
            locationTextBox.TabIndex = 5;
            locationTextBox.TextChanged += LocationTextBox_TextChanged;
            // 
            // sizeLabel
            // 
            sizeLabel.AutoSize = true;
            sizeLabel.Location = new System.Drawing.Point(10, 100);
            sizeLabel.Margin = new Padding(4, 0, 4, 0);
            sizeLabel.Name = "sizeLabel";
            sizeLabel.Size = new System.Drawing.Size(30, 15);
            sizeLabel.TabIndex = 6;
            sizeLabel.Text = "&Size:";
            // 
            // sizeTextBox
            // 
            sizeTextBox.Location = new System.Drawing.Point(169, 97);
            sizeTextBox.Margin = new Padding(4, 3, 4, 3);
            sizeTextBox.Name = "sizeTextBox";
            sizeTextBox.Size = new System.Drawing.Size(272, 23);
            sizeTextBox.TabIndex = 7;
            sizeTextBox.TextChanged += SizeTextBox_TextChanged;
            // 
            // scrollTextCheckBox
            // 
            scrollTextCheckBox.AutoSize = true;
            scrollTextCheckBox.Location = new System.Drawing.Point(169, 333);
            scrollTextCheckBox.Margin = new Padding(4, 3, 4, 3);
            scrollTextCheckBox.Name = "scrollTextCheckBox";
            scrollTextCheckBox.Size = new System.Drawing.Size(122, 19);
            scrollTextCheckBox.TabIndex = 26;
            scrollTextCheckBox.Text = "Sc&roll text content";
            scrollTextCheckBox.UseVisualStyleBackColor = true;
            scrollTextCheckBox.CheckedChanged += ScrollTextCheckBox_CheckedChanged;
            // 
            // contentTypesLabel
            // 
            contentTypesLabel.AutoSize = true;
            contentTypesLabel.Location = new System.Drawing.Point(10, 249);
            contentTypesLabel.Margin = new Padding(4, 0, 4, 0);
            contentTypesLabel.Name = "contentTypesLabel";
            contentTypesLabel.Size = new System.Drawing.Size(84, 15);
            contentTypesLabel.TabIndex = 17;
            contentTypesLabel.Text = "Content &types:";
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 3;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 212f));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 30f));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 30f));
            tableLayoutPanel1.Controls.Add(colorBox, 0, 0);
            tableLayoutPanel1.Controls.Add(browseColorButton, 1, 0);
            tableLayoutPanel1.Controls.Add(clearColorButton, 2, 0);
            tableLayoutPanel1.Location = new System.Drawing.Point(169, 127);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 1;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tableLayoutPanel1.Size = new System.Drawing.Size(272, 23);
            tableLayoutPanel1.TabIndex = 41;
            // 
            // colorBox
            // 
            colorBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            colorBox.Location = new System.Drawing.Point(0, 0);
            colorBox.Margin = new Padding(0, 0, 2, 0);
            colorBox.Name = "colorBox";
            colorBox.Size = new System.Drawing.Size(210, 23);
            colorBox.TabIndex = 9;
            colorBox.TextAlign = HorizontalAlignment.Center;
            colorBox.TextChanged += ColorBox_TextChanged;
            // 
            // browseColorButton
            // 
            browseColorButton.Anchor = AnchorStyles.Left;
            browseColorButton.Location = new System.Drawing.Point(212, 0);
            browseColorButton.Margin = new Padding(0);
            browseColorButton.Name = "browseColorButton";
            browseColorButton.Size = new System.Drawing.Size(30, 23);
            browseColorButton.TabIndex = 10;
            browseColorButton.Text = "...";
            browseColorButton.UseVisualStyleBackColor = true;
            browseColorButton.Click += BrowseColorButton_Click;
            // 
            // clearColorButton
            // 
            clearColorButton.Anchor = AnchorStyles.Left;
            clearColorButton.Image = Properties.Resources.DeleteHS;
            clearColorButton.Location = new System.Drawing.Point(242, 0);
            clearColorButton.Margin = new Padding(0);
            clearColorButton.Name = "clearColorButton";
            clearColorButton.Size = new System.Drawing.Size(30, 23);
            clearColorButton.TabIndex = 11;
            clearColorButton.UseVisualStyleBackColor = true;
            clearColorButton.Click += ClearColorButton_Click;
            // 
            // tableLayoutPanel2
            // 
            tableLayoutPanel2.ColumnCount = 2;
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 242f));
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 30f));
            tableLayoutPanel2.Controls.Add(contentTypesTextBox, 0, 0);
            tableLayoutPanel2.Controls.Add(contentTypesButton, 1, 0);
            tableLayoutPanel2.Location = new System.Drawing.Point(169, 246);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            tableLayoutPanel2.RowCount = 1;
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tableLayoutPanel2.Size = new System.Drawing.Size(272, 23);
            tableLayoutPanel2.TabIndex = 42;
            // 
            // contentTypesTextBox
            // 
            contentTypesTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            contentTypesTextBox.Location = new System.Drawing.Point(0, 0);
            contentTypesTextBox.Margin = new Padding(0, 0, 2, 0);
            contentTypesTextBox.Name = "contentTypesTextBox";
            contentTypesTextBox.ReadOnly = true;
            contentTypesTextBox.Size = new System.Drawing.Size(240, 23);
            contentTypesTextBox.TabIndex = 18;
            // 
            // contentTypesButton
            // 
            contentTypesButton.Anchor = AnchorStyles.Left;
            contentTypesButton.Location = new System.Drawing.Point(242, 0);
            contentTypesButton.Margin = new Padding(0);
            contentTypesButton.Name = "contentTypesButton";
            contentTypesButton.Size = new System.Drawing.Size(30, 23);
            contentTypesButton.TabIndex = 19;
            contentTypesButton.Text = "...";
            contentTypesButton.UseVisualStyleBackColor = true;
            contentTypesButton.Click += ContentTypesButton_Click;
            // 
            // tableLayoutPanel3
            // 
            tableLayoutPanel3.ColumnCount = 3;
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 212f));
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 30f));
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 30f));
            tableLayoutPanel3.Controls.Add(textFormatTextBox, 0, 0);
            tableLayoutPanel3.Controls.Add(textFormatButton, 1, 0);
            tableLayoutPanel3.Controls.Add(textFormatClearButtton, 2, 0);
            tableLayoutPanel3.Location = new System.Drawing.Point(169, 275);
            tableLayoutPanel3.Name = "tableLayoutPanel3";
            tableLayoutPanel3.RowCount = 1;
            tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
            tableLayoutPanel3.Size = new System.Drawing.Size(272, 23);
            tableLayoutPanel3.TabIndex = 43;
            // 
            // textFormatTextBox
            // 
            textFormatTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            textFormatTextBox.Location = new System.Drawing.Point(0, 0);
            textFormatTextBox.Margin = new Padding(0, 0, 2, 0);
            textFormatTextBox.Name = "textFormatTextBox";
            textFormatTextBox.ReadOnly = true;
            textFormatTextBox.Size = new System.Drawing.Size(210, 23);
            textFormatTextBox.TabIndex = 21;
            // 
            // textFormatButton
            // 
            textFormatButton.Anchor = AnchorStyles.Left;
            textFormatButton.Location = new System.Drawing.Point(212, 0);
            textFormatButton.Margin = new Padding(0);
            textFormatButton.Name = "textFormatButton";
            textFormatButton.Size = new System.Drawing.Size(30, 23);
            textFormatButton.TabIndex = 22;
            textFormatButton.Text = "...";
            textFormatButton.UseVisualStyleBackColor = true;
            textFormatButton.Click += TextFormatButton_Click;
            // 
            // textFormatClearButtton
            // 
            textFormatClearButtton.Anchor = AnchorStyles.Left;
            textFormatClearButtton.Image = Properties.Resources.DeleteHS;
            textFormatClearButtton.Location = new System.Drawing.Point(242, 0);
            textFormatClearButtton.Margin = new Padding(0);
            textFormatClearButtton.Name = "textFormatClearButtton";
            textFormatClearButtton.Size = new System.Drawing.Size(30, 23);
            textFormatClearButtton.TabIndex = 23;
            textFormatClearButtton.UseVisualStyleBackColor = true;
            textFormatClearButtton.Click += TextFormatClearButtton_Click;
            // 
            // tableLayoutPanel4
            // 
            tableLayoutPanel4.ColumnCount = 3;
            tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 212f));
            tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 30f));
            tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 30f));
            tableLayoutPanel4.Controls.Add(effectTextBox, 0, 0);
            tableLayoutPanel4.Controls.Add(effectButton, 1, 0);
            tableLayoutPanel4.Controls.Add(effectClearButton, 2, 0);
            tableLayoutPanel4.Location = new System.Drawing.Point(169, 391);
            tableLayoutPanel4.Name = "tableLayoutPanel4";
            tableLayoutPanel4.RowCount = 1;
            tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
            tableLayoutPanel4.Size = new System.Drawing.Size(272, 23);
            tableLayoutPanel4.TabIndex = 44;
            // 
            // effectTextBox
            // 
            effectTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            effectTextBox.Location = new System.Drawing.Point(0, 0);
            effectTextBox.Margin = new Padding(0, 0, 2, 0);
            effectTextBox.Name = "effectTextBox";
            effectTextBox.ReadOnly = true;
            effectTextBox.Size = new System.Drawing.Size(210, 23);
            effectTextBox.TabIndex = 29;
            // 
            // effectButton
            // 
            effectButton.Anchor = AnchorStyles.Left;
            effectButton.Location = new System.Drawing.Point(212, 0);
            effectButton.Margin = new Padding(0);
            effectButton.Name = "effectButton";
            effectButton.Size = new System.Drawing.Size(30, 23);
            effectButton.TabIndex = 30;
            effectButton.Text = "...";
            effectButton.UseVisualStyleBackColor = true;
            effectButton.Click += EffectButton_Click;
            // 
            // effectClearButton
            // 
            effectClearButton.Anchor = AnchorStyles.Left;
            effectClearButton.Image = Properties.Resources.DeleteHS;
            effectClearButton.Location = new System.Drawing.Point(242, 0);
            effectClearButton.Margin = new Padding(0);
            effectClearButton.Name = "effectClearButton";
            effectClearButton.Size = new System.Drawing.Size(30, 23);
            effectClearButton.TabIndex = 31;
            effectClearButton.UseVisualStyleBackColor = true;
            effectClearButton.Click += EffectClearButton_Click;
            // 
            // tableLayoutPanel5
            // 
            tableLayoutPanel5.ColumnCount = 3;
            tableLayoutPanel5.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 212f));
            tableLayoutPanel5.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 30f));
            tableLayoutPanel5.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 30f));
            tableLayoutPanel5.Controls.Add(interactivityTextBox, 0, 0);
            tableLayoutPanel5.Controls.Add(interactivityButton, 1, 0);
            tableLayoutPanel5.Controls.Add(interactivityClearButton, 2, 0);
            tableLayoutPanel5.Location = new System.Drawing.Point(169, 422);
            tableLayoutPanel5.Name = "tableLayoutPanel5";
            tableLayoutPanel5.RowCount = 1;
            tableLayoutPanel5.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tableLayoutPanel5.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
            tableLayoutPanel5.Size = new System.Drawing.Size(272, 23);
            tableLayoutPanel5.TabIndex = 45;
            // 
            // interactivityTextBox
            // 
            interactivityTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            interactivityTextBox.Location = new System.Drawing.Point(0, 0);
            interactivityTextBox.Margin = new Padding(0, 0, 2, 0);
            interactivityTextBox.Name = "interactivityTextBox";
            interactivityTextBox.ReadOnly = true;
            interactivityTextBox.Size = new System.Drawing.Size(210, 23);
            interactivityTextBox.TabIndex = 33;
            // 
            // interactivityButton
            // 
            interactivityButton.Anchor = AnchorStyles.Left;
            interactivityButton.Location = new System.Drawing.Point(212, 0);
            interactivityButton.Margin = new Padding(0);
            interactivityButton.Name = "interactivityButton";
            interactivityButton.Size = new System.Drawing.Size(30, 23);
            interactivityButton.TabIndex = 34;
            interactivityButton.Text = "...";
            interactivityButton.UseVisualStyleBackColor = true;
            interactivityButton.Click += InteractivityButton_Click;
            // 
            // interactivityClearButton
            // 
            interactivityClearButton.Anchor = AnchorStyles.Left;
            interactivityClearButton.Image = Properties.Resources.DeleteHS;
            interactivityClearButton.Location = new System.Drawing.Point(242, 0);
            interactivityClearButton.Margin = new Padding(0);
            interactivityClearButton.Name = "interactivityClearButton";
            interactivityClearButton.Size = new System.Drawing.Size(30, 23);
            interactivityClearButton.TabIndex = 35;
            interactivityClearButton.UseVisualStyleBackColor = true;
            interactivityClearButton.Click += InteractivityClearButton_Click;
            // 
            // securityTabPage
            // 
            securityTabPage.Location = new System.Drawing.Point(4, 24);
            securityTabPage.Margin = new Padding(2);
            securityTabPage.Name = "securityTabPage";
            securityTabPage.Padding = new Padding(2);
            securityTabPage.Size = new System.Drawing.Size(456, 585);
            securityTabPage.TabIndex = 1;
            securityTabPage.Text = "Security";
            securityTabPage.UseVisualStyleBackColor = true;
            // 
            // FormatTemplateRegionPropertiesDialog
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7f, 15f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(493, 674);
            Controls.Add(tabControl);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = Properties.Resources.ContentManagerClient;
            Margin = new Padding(4, 3, 4, 3);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormatTemplateRegionPropertiesDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Region Properties";
            tabControl.ResumeLayout(false);
            generalTabPage.ResumeLayout(false);
            generalTabPage.PerformLayout();
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            tableLayoutPanel2.ResumeLayout(false);
            tableLayoutPanel2.PerformLayout();
            tableLayoutPanel3.ResumeLayout(false);
            tableLayoutPanel3.PerformLayout();
            tableLayoutPanel4.ResumeLayout(false);
            tableLayoutPanel4.PerformLayout();
            tableLayoutPanel5.ResumeLayout(false);
            tableLayoutPanel5.PerformLayout();
            ResumeLayout(false);
        }

        #endregion Designer
    }
}
