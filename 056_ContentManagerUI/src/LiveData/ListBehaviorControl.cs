/*
 * Edits a popup list click behavior in a WinForms panel. The user picks a target region, the list
 * direction and orientation, a label, and either a directory path or a set of items taken from the
 * region, while an embedded sample field supplies the text format and background image. The
 * Behavior getter builds a new behavior object from the current control state, and the setter
 * loads one back into the controls, so the two must stay in step field by field. Edits to the
 * source radio buttons, the directory text, the item selection and the target region raise
 * Changed, and IsValid reports whether the current state describes a usable list.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using ContentManager.DataModel;
using ContentManager.UI.Forms;
using ContentManager.UI.Forms.Triggers;
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.Triggers;
using ContentManager.UI.ViewModels;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.LiveData
{
    internal partial class ListBehaviorControl : UserControl, IListBehaviorControl
    {
        /// <summary>
        /// Not readonly because it is assigned inside CreateSampleTextControl rather than directly
        /// in a constructor.
        /// </summary>
        private ListBehaviorFieldControl _sampleTextControl;
        /// <summary>
        /// Set once by the public constructor, which rejects null.
        /// </summary>
        private readonly ScheduledContent _sourceScheduledItem;
        /// <summary>
        /// Wraps the target region combo box. It is null only until the public constructor creates
        /// it, which is why UpdateTargetContentListBox, Behavior and IsValid check it first.
        /// </summary>
        private readonly ScheduledRegionList _targetScheduledRegions;

        /// <summary>
        /// Builds the designer controls first and then adds the sample field, so the sample field
        /// comes after every designer control in Controls; it is reached only through the public
        /// constructor.
        /// </summary>
        private ListBehaviorControl()
        {
            InitializeComponent();
            CreateSampleTextControl();
        }

        /// <summary>
        /// Hides Object.GetType with new, so only calls made through a ListBehaviorControl-typed
        /// reference get the interface type; a call through an object reference still returns the
        /// runtime type.
        /// </summary>
        public new Type GetType()
        {
            return typeof(IListBehaviorControl);
        }

        /// <summary>
        /// This is a bit of a messy approach.  Ideally, the normal stuff on TriggerPropertiesControl would have also created the sample text field, 
        /// and constructed it with a UISettings 
        /// </summary>
        private void CreateSampleTextControl()
        {
            // Placed beside the item list box (x 18, width 170) at the same top y of 103 and with
            // the same 170 by 147 size. Anchoring on all four sides lets it grow with the control
            // while the list box keeps its width.
            _sampleTextControl = new ListBehaviorFieldControl()
            {
                BackgroundImageLayout = System.Windows.Forms.ImageLayout.None,
                CanEdit = true,
                CanResizeHorizontal = false,
                CanResizeVertical = false,
                CanShowTextFormatMenuItems = true,
                EditOnClick = true,
                EffectData = null,
                HighlightedFilter = null,
                Leading = null,
                Location = new System.Drawing.Point(216, 103),
                Margin = new System.Windows.Forms.Padding(2, 0, 2, 0),
                Name = "_sampleTextControl",
                Size = new System.Drawing.Size(170, 147),
                Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right,
                TabIndex = 17,
                TabStop = true,
                Text = "Sample Text",
                TextFormatVariableName = null,
                UseMnemonic = false
            };
            Controls.Add(_sampleTextControl);
        }

        /// <summary>
        /// Handlers are attached before any state is set, but Changed cannot have subscribers until
        /// construction returns, so events raised while building reach nobody.
        /// </summary>
        public ListBehaviorControl(ScheduledContent sourceScheduledItem, IPlayerContext context)
            : this()
        {
            _listFromDirectoryRadioButton.CheckedChanged += new EventHandler(ListDirectoryRadioButton_CheckedChanged);
            _listFromRegionRadioButton.CheckedChanged += new EventHandler(ListRadioButton_CheckedChanged);
            _listFromDirectoryTextBox.TextChanged += new EventHandler(ListDirectoryTextBox_TextChanged);
            _targetContentListBox.SelectedIndexChanged += new EventHandler(TargetContentListBox_SelectedIndexChanged);
            _listFromDirectoryBrowseButton.Click += new System.EventHandler(ListDirectoryButton_Click);

            // Both combos start at index 0, the first enum value.
            InitializeListDirectionComboBox();
            InitializeListOrientationComboBox();

            _sampleTextControl.PlayerContext = context;
            _sampleTextControl.CanAlignText = true;
            _sampleTextControl.CanConvertText = false;
            _sampleTextControl.CanDelete = false;
            _sampleTextControl.CanEditFont = true;
            _sampleTextControl.CanEditForeColor = true;
            _sampleTextControl.CanSetBackgroundImage = true;
            _sampleTextControl.CanSetPagination = false;
            _sampleTextControl.CanBringToFrontAndSendToBack = false;
            _sampleTextControl.CanCopy = false;
            _sampleTextControl.CanCopyFormat = false;
            _sampleTextControl.FieldSizeEqualsBackgroundImageSize = false;
            _sampleTextControl.Resize += new EventHandler(ListFieldControl_Resize);

            // Throws ArgumentNullException before the region list is built from the item.
            _sourceScheduledItem = sourceScheduledItem ?? throw new ArgumentNullException(nameof(sourceScheduledItem));

            // The region list is handed the combo box to fill and manage; its
            // SelectedRegionChanged handler refreshes the item list and raises Changed.
            _targetScheduledRegions = new ScheduledRegionList(sourceScheduledItem, _targetRegionComboBox);
            _targetScheduledRegions.SelectedRegionChanged += new EventHandler(TargetScheduledRegions_SelectedRegionChanged);

            // Syncs the enabled state with the designer default, where the directory radio button
            // starts checked, then fills the item list for whatever region is selected.
            CheckSelectedRadioButton();
            UpdateTargetContentListBox();
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ScheduledContent SourceScheduledItem
        {
            get { return _sourceScheduledItem; }
        }

        private void TargetScheduledRegions_SelectedRegionChanged(object sender, EventArgs e)
        {
            UpdateTargetContentListBox();
            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Adds one display string per PopupListOrientation value in Enum.GetValues order, so combo
        /// index i stands for the i-th value. The Behavior getter and setter cast directly between
        /// index and enum, which matches only while the values run 0, 1, 2 and so on. A value with
        /// no case in OrientationToString throws here and so fails construction.
        /// </summary>
        private void InitializeListOrientationComboBox()
        {
            _listOrientationComboBox.BeginUpdate();
            _listOrientationComboBox.Items.Clear();
            foreach (object plo in Enum.GetValues(typeof(PopupListOrientation)))
            {
                _listOrientationComboBox.Items.Add(OrientationToString((PopupListOrientation)plo));
            }
            _listOrientationComboBox.SelectedIndex = 0;
            _listOrientationComboBox.EndUpdate();
        }

        /// <summary>
        /// Same scheme as the orientation combo, using PopupListDirection and DirectionToString.
        /// </summary>
        private void InitializeListDirectionComboBox()
        {
            _listDirectionComboBox.BeginUpdate();
            _listDirectionComboBox.Items.Clear();
            foreach (object pld in Enum.GetValues(typeof(PopupListDirection)))
            {
                _listDirectionComboBox.Items.Add(DirectionToString((PopupListDirection)pld));
            }
            _listDirectionComboBox.SelectedIndex = 0;
            _listDirectionComboBox.EndUpdate();
        }

        /// <summary>
        /// Returns early until the region list exists. Otherwise it binds a fresh list: the
        /// contents collected from the selected region, or an empty list when there is no
        /// selection, which clears the box. Replacing DataSource rebinds the items, so any item
        /// choice must be applied after this runs.
        /// </summary>
        private void UpdateTargetContentListBox()
        {
            if (_targetScheduledRegions == null)
                return;
            List<ScheduledContent> list = new List<ScheduledContent>();

            if (_targetScheduledRegions.HasSelection)
            {
                var selectedRegion = _targetScheduledRegions.SelectedRegion;
                if (null != selectedRegion)
                    TriggerPropertiesControl.CollectScheduledContents(selectedRegion, list);
            }

            _targetContentListBox.BeginUpdate();
            _targetContentListBox.DisplayMember = "Name";
            _targetContentListBox.ValueMember = "UniqueId";
            _targetContentListBox.DataSource = list;
            _targetContentListBox.EndUpdate();
        }

        /// <summary>
        /// Switching the source raises CheckedChanged on both radio buttons, so one switch runs
        /// both handlers and raises Changed twice.
        /// </summary>
        private void ListDirectoryRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            CheckSelectedRadioButton();
            OnChanged(EventArgs.Empty);
        }

        private void ListRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            CheckSelectedRadioButton();
            OnChanged(EventArgs.Empty);
        }

        private void ListDirectoryButton_Click(object sender, System.EventArgs e)
        {
            string directory;
            // Cancelling leaves the path unchanged. Accepting sets the text, which raises
            // TextChanged and so Changed.
            if (Forms.DialogHelper.ShowFolderBrowserDialog("Select folder where the content resides.", true, _listFromDirectoryTextBox.Text, this, out directory))
            {
                _listFromDirectoryTextBox.Text = directory;
            }
        }

        private void ListDirectoryTextBox_TextChanged(object sender, EventArgs e)
        {
            OnChanged(EventArgs.Empty);
        }

        private void TargetContentListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// The directory text and browse button follow the directory radio button, and the item
        /// list follows the region radio button. The two buttons are mutually exclusive, so at most
        /// one input group is enabled.
        /// </summary>
        private void CheckSelectedRadioButton()
        {
            _listFromDirectoryTextBox.Enabled = _listFromDirectoryBrowseButton.Enabled = _listFromDirectoryRadioButton.Checked;
            _targetContentListBox.Enabled = _listFromRegionRadioButton.Checked;
        }

        private void ListFieldControl_Resize(object sender, EventArgs e)
        {
        }

        #region IListBehaviorControl Members

        public InteractiveClickBehavior CreateDefaultBehavior()
        {
            // Returns a new region-based list behavior.
            return new PopupListClickBehavior();
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public InteractiveClickBehavior Behavior
        {
            get
            {
                if (null == _targetScheduledRegions)
                    return null;
                string regionId;
                // The region id is sent only when the region list allows selection and has one;
                // otherwise the behavior carries a null region id.
                if (_targetScheduledRegions.CanSelect && _targetScheduledRegions.HasSelection)
                    regionId = _targetScheduledRegions.SelectedId.ToString();
                else
                    regionId = null;

                ListClickBehavior behavior;
                if (_listFromDirectoryRadioButton.Checked)
                {
                    behavior = new PopupDirectoryListClickBehavior()
                    {
                        RegionId = regionId,
                        Path = _listFromDirectoryTextBox.Text
                    };
                }
                else if (_listFromRegionRadioButton.Checked)
                {
                    PopupListClickBehavior retval = new PopupListClickBehavior();

                    // Builds one address per selected item, all sharing the same region id and
                    // taken in index order. For example, with items 0 and 2 of three selected, two
                    // addresses result.
                    foreach (int index in _targetContentListBox.SelectedIndices)
                    {
                        retval.AddContentAddress(new ContentAddress()
                        {
                            RegionId = regionId,
                            ContentId = ((ScheduledContent)_targetContentListBox.Items[index]).ContentUniqueId.ToString() // the Value member points to item.UniqueId
                        });
                    }
                    behavior = retval;
                }
                else
                {
                    // Reached only when neither radio button is checked.
                    throw new InvalidOperationException("Unexpected list radio button state.");
                }

                // Combo indices convert straight to enum values, relying on the fill order set up
                // in the Initialize methods.
                behavior.Direction = (PopupListDirection)_listDirectionComboBox.SelectedIndex;
                behavior.Orientation = (PopupListOrientation)_listOrientationComboBox.SelectedIndex;
                // The text format and background come from the sample field, and the label comes
                // from the text box, which the designer caps at 50 characters.
                behavior.TextFormat = _sampleTextControl.CreateTextFormat();
                behavior.Background = _sampleTextControl.BackgroundImageUrl;
                behavior.Label = _labelTextBox.Text;

                return behavior;
            }
            set
            {
                // Directory behaviors are tested first. A value that is neither a directory
                // behavior nor a region-based list behavior, including null, ends in the
                // ArgumentException below.
                PopupDirectoryListClickBehavior directoryBehavior = value as PopupDirectoryListClickBehavior;
                if (null != directoryBehavior)
                {
                    Guid id;
                    // A missing or malformed region id is ignored and leaves the current region
                    // selection as it is.
                    if (Guid.TryParse(directoryBehavior.RegionId, out id))
                    {
                        _targetScheduledRegions.SelectRegion(id);
                    }
                    _listFromDirectoryRadioButton.Checked = true;
                    _listFromDirectoryTextBox.Text = directoryBehavior.Path;
                }
                else
                {
                    PopupListClickBehavior listBehavior = value as PopupListClickBehavior;
                    if (null != listBehavior)
                    {
                        _listFromRegionRadioButton.Checked = true;
                        IEnumerable<ContentAddress> addresses = listBehavior.Addresses;
                        if (null != addresses)
                        {
                            // The region is taken from the first address only. A non-empty id that
                            // is not a valid Guid makes new Guid throw FormatException.
                            if (addresses.Any())
                            {
                                string regionId = listBehavior.Addresses.First().RegionId;
                                if (!string.IsNullOrEmpty(regionId))
                                {
                                    // The region is selected before the items, so if SelectRegion
                                    // raises SelectedRegionChanged and rebuilds the item list, the
                                    // marks are applied to the new items and not wiped.
                                    _targetScheduledRegions.SelectRegion(new Guid(regionId));
                                }
                            }

                            SelectTargetContentListBoxItems(addresses);
                        }
                    }
                    else
                    {
                        throw new ArgumentException("value must be of type ListClickBehavior");
                    }
                }

                // This cast cannot fail: both branches above handled a ListClickBehavior subtype,
                // and every other value has already thrown.
                ListClickBehavior behavior = (ListClickBehavior)value;

                // An index outside the combo's range throws ArgumentOutOfRangeException, so stored
                // enum values must stay within the filled items.
                _listDirectionComboBox.SelectedIndex = (int)behavior.Direction;
                _listOrientationComboBox.SelectedIndex = (int)behavior.Orientation;
                _sampleTextControl.SetTextFormat(behavior.TextFormat);
                _sampleTextControl.BackgroundImageUrl = behavior.Background;
                _labelTextBox.Text = behavior.Label;
            }
        }

        /// <summary>
        /// Marks each item whose ContentUniqueId string equals the ContentId of any address and
        /// clears every other item, so the current selection is replaced exactly; addresses with no
        /// matching item are ignored. For example, with items A, B and C and addresses for C and D,
        /// only index 2 ends up selected.
        /// </summary>
        private void SelectTargetContentListBoxItems(IEnumerable<ContentAddress> addresses)
        {
            List<bool> itemSelected = new List<bool>(_targetContentListBox.Items.Count);
            foreach (ScheduledContent item in _targetContentListBox.Items)
            {
                string listBoxItemId = item.ContentUniqueId.ToString(); // the Value member points to item.UniqueId
                itemSelected.Add(addresses.Any(address => address.ContentId == listBoxItemId));
            }

            for (int i = 0; i < itemSelected.Count; i++)
            {
                _targetContentListBox.SetSelected(i, itemSelected[i]);
            }
        }


        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsValid
        {
            get
            {
                // Without a region list no behavior can be built.
                if (null == _targetScheduledRegions)
                {
                    return false;
                }

                // When regions can be chosen, one must be chosen.
                if (_targetScheduledRegions.CanSelect && !_targetScheduledRegions.HasSelection)
                {
                    return false;
                }

                if (_listFromDirectoryRadioButton.Checked)
                {
                    // Any non-empty path passes, including whitespace.
                    return !string.IsNullOrEmpty(_listFromDirectoryTextBox.Text);
                }
                else if (_listFromRegionRadioButton.Checked)
                {
                    // Region mode needs at least one selected item.
                    return (_targetContentListBox.SelectedIndices.Count > 0);
                }
                else
                {
                    return false;
                }
            }

        }

        /// <summary>
        /// Raised by the radio, directory text, list selection and region handlers above.
        /// </summary>
        public event EventHandler? Changed;
        private void OnChanged(EventArgs e)
        {
            Changed?.Invoke(this, e);
        }

        #endregion

        /// <summary>
        /// The returned phrases complete the sentence formed by the surrounding labels, for example
        /// "Show list vertically below the clicked region".
        /// </summary>
        private static string OrientationToString(PopupListOrientation plo)
        {
            switch (plo)
            {
                case PopupListOrientation.Above:
                    return "above";
                case PopupListOrientation.Below:
                    return "below";
                case PopupListOrientation.Left:
                    return "to the left of";
                case PopupListOrientation.Right:
                    return "to the right of";
                default:
                    throw new ArgumentException("Unknown orientation: " + plo.ToString());
            }
        }

        /// <summary>
        /// Throws for any value without a case, which would fail InitializeListDirectionComboBox.
        /// </summary>
        private static string DirectionToString(PopupListDirection pld)
        {
            switch (pld)
            {
                case PopupListDirection.Vertical:
                    return "vertically";
                case PopupListDirection.Horizontal:
                    return "horizontally";
                default:
                    throw new ArgumentException("Unknown direction: " + pld.ToString());
            }
        }
    }
}
