/*
 * Edits a Machine's multicast sync settings, RS-232 display control, screen-flush settings and
 * custom fonts in a WinForms panel. Read loads a machine into the controls and fills the
 * display-type combo with a fixed legacy list followed by one entry per display configuration in
 * the provider's settings. Write copies the controls back and resolves the chosen entry to a
 * configuration name and URL. Most control changes call RaiseStateChanged, and IsValid checks the
 * RS-232 port and the comma-separated display IDs only when a type other than NonRs232 is
 * selected. _isInitializing stays true through construction and Read, so the LG display-ID default
 * is not applied while values are being loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.Channels;
using ZalvaTro.Base;
using ZalvaTro.Deploy;
using ZalvaTro.Download.Context;
using ContentManager.Services;
using ZalvaTro.Download.Sync;
using SyncType = ZalvaTro.Download.Sync.SyncType;

namespace ContentManager.UI
{
    public partial class MachineAdvancedPropertiesControl : EntityPropertiesControl
    {
        #region Constructors
        public MachineAdvancedPropertiesControl(IPlayerContext context) 
        {
            // Raised before InitializeComponent so that any handler fired while controls and the
            // sync adapter are set up sees the control as initializing.
            _isInitializing = true;

            InitializeComponent();

            Context = context;
            // Context is assigned before it is handed on, so the child screen-flush control gets
            // the same player context.
            _screenFlushProperties.Context = context;

            // The adapter owns the synchronization-role combo, and its ValueChanged event is
            // forwarded as a state change.
            _syncTypeAdapter = new SyncTypeControlAdapter(_synchronizationRoleComboBox);
            _syncTypeAdapter.ValueChanged += SyncTypeAdapter_ValueChanged;
            _syncTypeAdapter.SetSelectedSyncType(SyncType.None);

            _isInitializing = false;
        }

        #endregion

        #region Events

        /// <summary>
        /// Wired to both SelectedValueChanged and EnabledChanged of the display-type combo. It
        /// refreshes which RS-232 fields are enabled and then reports a state change.
        /// </summary>
        private void UpdateDisplayPortEnablementHandler(object sender, EventArgs e)
        {
            UpdateDisplayPortEnablement();

            // The probe has an empty description, but a non-Generic type is compared on type
            // alone, so it matches the "LG - Legacy" entry.
            if (!_isInitializing && new DescriptiveDisplayType(MachineDisplayType.Lg, string.Empty).Equals(_displayTypeComboBox.SelectedItem))
            {
                IEnumerable<uint> ids = GetDisplayIdsFromControl();
                // && binds tighter than ||. An empty box becomes "1", and so does the text "0",
                // which parses to the single ID 0. Text such as "0,2" is left as it is.
                if (!ids.Any() || ids.Count() == 1 && ids.First() == 0)
                {
                    PopulateDisplayIdsControl(new List<uint>() { 1 });
                }
            }

            RaiseStateChanged();
        }

        private void OnStateChangedHandler(object sender, EventArgs e)
        {
            RaiseStateChanged();
        }

        #endregion

        /// <summary>
        /// Combo items, appended in order: the legacy entries first, with NonRs232 "None" at index
        /// 0, then the settings entries. Read relies on that first index.
        /// </summary>
        private readonly List<DescriptiveDisplayType> _descriptiveDisplayTypes = new List<DescriptiveDisplayType>();
        /// <summary>
        /// Working copy of the machine's fonts. Read replaces it, the fonts dialog edits it, and
        /// Write passes it to machine.Fonts.
        /// </summary>
        List<CustomFont> _fonts = new List<CustomFont>();
        /// <summary>
        /// Fonts inherited from ancestor levels. They are gathered in Read and shown in the fonts
        /// dialog alongside the machine's own fonts.
        /// </summary>
        private readonly List<Tuple<ILevel, IList<CustomFont>>> _ancestorFonts = new List<Tuple<ILevel, IList<CustomFont>>>();

        private void LoadLegacyDisplayTypes()
        {
            _descriptiveDisplayTypes.Add(new DescriptiveDisplayType(MachineDisplayType.NonRs232, "None"));
            _descriptiveDisplayTypes.Add(new DescriptiveDisplayType(MachineDisplayType.Lg, "LG - Legacy"));
            _descriptiveDisplayTypes.Add(new DescriptiveDisplayType(MachineDisplayType.Nec, "NEC - Legacy"));
            _descriptiveDisplayTypes.Add(new DescriptiveDisplayType(MachineDisplayType.Olevia, "Olevia - Legacy"));
            _descriptiveDisplayTypes.Add(new DescriptiveDisplayType(MachineDisplayType.Samsung, "Samsung - Legacy"));
            _descriptiveDisplayTypes.Add(new DescriptiveDisplayType(MachineDisplayType.SharpAquos, "Sharp Aquos - Legacy"));
            _descriptiveDisplayTypes.Add(new DescriptiveDisplayType(MachineDisplayType.Sony, "Sony - Legacy"));
            _descriptiveDisplayTypes.Add(new DescriptiveDisplayType(MachineDisplayType.PanelWorx, "PanelWorx - Legacy"));
            _descriptiveDisplayTypes.Add(new DescriptiveDisplayType(MachineDisplayType.SharpPNE, "Sharp PNE - Legacy"));
            _descriptiveDisplayTypes.Add(new DescriptiveDisplayType(MachineDisplayType.SharpPNEVideowall, "Sharp PNE VideoWall - Legacy"));
            _descriptiveDisplayTypes.Add(new DescriptiveDisplayType(MachineDisplayType.SunBrite, "SunBrite - Legacy"));
            _descriptiveDisplayTypes.Add(new DescriptiveDisplayType(MachineDisplayType.Chilin, "Chilin - Legacy"));
        }

        private void LoadDatabaseSettingsDisplayTypes(IDataLookupHelper dataHelper)
        {
            // Each settings entry is given MachineDisplayType.Generic and its configuration name
            // as description. Write later matches on that name to find the configuration.
            foreach (var displayInfo in dataHelper.Settings.DisplayInfoItems)
            {
                _descriptiveDisplayTypes.Add(new DescriptiveDisplayType(MachineDisplayType.Generic, displayInfo.DisplayConfigurationName));
            }
        }

        private void InitializeDisplayTypesCombo(IDataLookupHelper dataHelper)
        {
            LoadLegacyDisplayTypes();

            LoadDatabaseSettingsDisplayTypes(dataHelper);

            // DropDownList stops free text, so SelectedItem is always one of the bound entries or
            // null.
            _displayTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            _displayTypeComboBox.Items.Clear();
            _displayTypeComboBox.DataSource = _descriptiveDisplayTypes;
            // The combo shows each entry's description, while SelectedItem remains the
            // DescriptiveDisplayType object.
            _displayTypeComboBox.DisplayMember = "DisplayTypeDesc";
        }

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the current property values are considered valid.
        /// Gets a value indicating whether all field property values are valid and complete. Prerequisite fields are checked
        /// first. Return false if any prerequisite check fails.
        /// </summary>
        /// <value>true if all user input fields are complete and valid, false otherwise.</value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool IsValid
        {
            get
            {
                bool isValid = true;

                // The display port is only valid if we select a valid display type.
                var selectedDisplayType = _displayTypeComboBox.SelectedItem as DescriptiveDisplayType;
                // A null selection, or NonRs232, skips the RS-232 checks, leaving only the
                // screen-flush result.
                if (selectedDisplayType != null)
                {
                    if (!MachineDisplayType.NonRs232.Equals(selectedDisplayType.DisplayType))
                    {
                        isValid = !string.Empty.Equals(_displayPortTextBox.Text.Trim());

                        // If the RS232 display port is valid, validate the Display IDs.
                        var displayIdsText = _displayIdsTextBox.Text;
                        isValid = isValid && !String.IsNullOrWhiteSpace(displayIdsText);

                        if (isValid)
                        {
                            // Each comma-separated piece must parse as a uint. For example, "1,2"
                            // passes, "1, 2" passes because surrounding spaces are accepted, and
                            // "1,,2" or "1,-2" fails.
                            isValid = displayIdsText.Split(',').All(m =>
                            {
                                uint testDisplayId;
                                return uint.TryParse(m, out testDisplayId);
                            });
                        }
                    }
                }

                isValid = isValid && _screenFlushProperties.IsValid;

                return isValid;
            }
        }

        #endregion

        #region Base Class Members

        protected DeploymentChecker _currentChecker;

        /// <summary>
        /// Read.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="provider">Provider.</param>
        public override void Read(object value, IDataProviderHelper provider)
        {
            // Held true until the end of Read so that selecting a loaded LG type does not
            // overwrite the loaded display IDs with the default.
            _isInitializing = true;

            var machine = (Machine)value;
            base.Read(value, provider);

            InitializeDisplayTypesCombo(provider);

            if (machine.DisplayType == MachineDisplayType.NonRs232)
            {
                _displayTypeComboBox.SelectedIndex = 0;
            }
            else
            {
                // IndexOf uses DescriptiveDisplayType.Equals. A Generic type must also match
                // DisplayConfigName. If nothing matches, the result -1 clears the selection, and
                // Write will then store NonRs232.
                _displayTypeComboBox.SelectedIndex = _displayTypeComboBox.Items.IndexOf(
                    new DescriptiveDisplayType(machine.DisplayType, machine.DisplayConfigName));
            }

            _displayPortTextBox.Text = machine.DisplayPort;
            PopulateDisplayIdsControl(machine.DisplayIds);
            _syncTypeAdapter.SyncTypeExpr = machine.SyncTypeExpr;
            _multicastIPAddressTextBox.Text = machine.MulticastIPAddressExpr;
            _multicastPortTextBox.Text = machine.MulticastPortExpr;
            // NumericUpDown throws if the assigned value falls outside the 1..255 range set in
            // InitializeComponent.
            _multicastTtlNumericUpDown.Value = machine.MulticastTtl;
            _screenFlushProperties.Read(machine, provider);

            // there is not a "ScreenFlush" group box visible, so move the "fonts" button to accommodate.
            if (_screenFlushProperties.Collapsed)
            {
                // Moves the fonts button up by the height the collapsed screen-flush panel gives
                // up.
                _fontsButton.Top -= _screenFlushProperties.CollapseHeight;
            }

            _fonts = machine.Fonts.ToList();

            Location parentAsLocation = machine.Parent as Location;
            _ancestorFonts.Clear();
            // Ancestor fonts are gathered only when the parent is a Location. Otherwise the list
            // stays empty.
            parentAsLocation?.CollectAllFonts(_ancestorFonts);

            RaiseStateChanged();

            _isInitializing = false;
        }

        /// <summary>
        /// Write.
        /// </summary>
        /// <param name="value">Value.</param>
        public override void Write(object value)
        {
            var machine = (Machine)value;
            base.Write(value);

            object selectedItem = _displayTypeComboBox.SelectedItem;
            var displayType = selectedItem as DescriptiveDisplayType;
            if (displayType != null)
            {
                machine.DisplayType = displayType.DisplayType;
                // The lookup is by description, so a Generic entry finds its configuration. A
                // legacy entry such as "LG - Legacy" finds one only if a configuration carries
                // that same name.
                var currentDisplayConfig =
                    Provider.Settings.DisplayInfoItems.FirstOrDefault(
                        x => x.DisplayConfigurationName == displayType.DisplayTypeDesc);

                if (currentDisplayConfig != null)
                {
                    machine.DisplayConfigName = currentDisplayConfig.DisplayConfigurationName;
                    // Stores a clone instead of the settings' own DynamicUrl object.
                    machine.DisplayConfigUrl = (DynamicUrl)currentDisplayConfig?.DisplayConfigurationUrl.Clone();
                }
                else
                {
                    machine.DisplayConfigName = String.Empty;
                    machine.DisplayConfigUrl = null;
                }
            }
            else
            {
                // With no selection, the configuration name and URL already on the machine are
                // left unchanged.
                machine.DisplayType = MachineDisplayType.NonRs232;
            }

            // The port and IDs are written even when their boxes are disabled, so stale text for a
            // NonRs232 machine is kept.
            machine.DisplayPort = _displayPortTextBox.Text;
            machine.DisplayIds = GetDisplayIdsFromControl();

            //We SYNCONLY can not be controlled
            machine.Controllable = machine.DisplayType != MachineDisplayType.NonRs232;

            machine.SyncTypeExpr = _syncTypeAdapter.SyncTypeExpr;
            machine.MulticastIPAddressExpr = _multicastIPAddressTextBox.Text;
            machine.MulticastPortExpr = _multicastPortTextBox.Text;
            machine.MulticastTtl = (int)_multicastTtlNumericUpDown.Value;
            machine.Fonts = _fonts;

            _screenFlushProperties.Write(machine);
        }

        #endregion

        #region Control Content Management

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override string Caption
        {
            get { return "iDS Signage Player Properties"; }
        }

        public override void FocusFirstControl()
        {
            _multicastGroupBox.Focus();
        }

        private void UpdateDisplayPortEnablement()
        {
            var selectedDisplayType = _displayTypeComboBox.SelectedItem as DescriptiveDisplayType;
            if (selectedDisplayType != null)
            {
                // Both conditions are needed: a disabled combo disables the port and ID fields
                // whatever type is shown. A null selection leaves all four controls as they are.
                bool isRs232TypeSelected = _displayTypeComboBox.Enabled &&
                                           !MachineDisplayType.NonRs232.Equals(selectedDisplayType.DisplayType);

                bool v = _displayIdsTextBox.Enabled = isRs232TypeSelected;
                _displayIdLabel.Enabled = v;
                bool b = _displayPortTextBox.Enabled = v;
                _displayPortLabel.Enabled = b;
            }
        }

        #endregion Control Content Management

        #region Event Handlers

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            RaiseStateChanged();
        }

        private void MulticastAddressTextBox_TextChanged(object sender, EventArgs e)
        {
            RaiseStateChanged();
        }

        private void MulticastPortTextBox_TextChanged(object sender, EventArgs e)
        {
            RaiseStateChanged();
        }

        private void MulticastTtlNumericUpDown_valueChanged(object sender, EventArgs e)
        {
            RaiseStateChanged();
        }

        /// <summary>
        /// The displayId variable is captured and shared by both lambdas. ToList pulls each piece
        /// through Select and then Where in turn, so Where tests the value just parsed. A failed
        /// TryParse sets it to 0, so "3,x,5" gives [3,0,5]. Only a piece equal to uint.MaxValue is
        /// dropped. Empty text gives an empty list.
        /// </summary>
        private IEnumerable<uint> GetDisplayIdsFromControl()
        {
            List<uint> result = new List<uint>();
            var displayIds = _displayIdsTextBox.Text;
            if (!String.IsNullOrWhiteSpace(displayIds))
            {
                uint displayId = uint.MaxValue;
                result =
                    displayIds.Split(',')
                        .Select(m =>
                        {
                            uint.TryParse(m, out displayId);
                            return displayId;
                        })
                        .Where(m => displayId != uint.MaxValue).ToList();
            }
            return result;
        }

        private void PopulateDisplayIdsControl(IEnumerable<uint> displayIds)
        {
            var displayIdsAsString = String.Empty;
            if (displayIds != null && displayIds.Any())
            {
                // For example, [1, 2] becomes "1,2". Setting the text raises TextChanged and so a
                // state change.
                displayIdsAsString = String.Join(",", displayIds.Select(n => n.ToString()).ToArray());
            }
            _displayIdsTextBox.Text = displayIdsAsString;
        }

        private void DisplayIdsTextBox_TextChanged(object sender, EventArgs e)
        {
            RaiseStateChanged();
        }

        private void FontsButton_Click(object sender, EventArgs e)
        {
            using (ChannelFontsListDialog fontUpload = new ChannelFontsListDialog())
            {
                fontUpload.Text = "Custom Fonts";
                fontUpload.Context = Context;
                // The dialog receives the working list itself, and the ancestor list as a separate
                // source.
                fontUpload.Fonts = _fonts;
                fontUpload.AncestorFonts = _ancestorFonts;
                if (fontUpload.ShowDialog() == DialogResult.OK)
                {
                    // The list's contents are replaced in place on OK, so _fonts keeps its
                    // identity. Cancel leaves it untouched. No state change is raised here.
                    _fonts.Clear();
                    _fonts.AddRange(fontUpload.Fonts);
                }
            }
        }

        private void SyncTypeAdapter_ValueChanged(object sender, EventArgs e)
        {
            RaiseStateChanged();
        }

        private void ScreenFlushProperties_StateChanged(object sender, EventArgs e)
        {
            RaiseStateChanged();
        }

        private void DisposeCurrentChecker()
        {
            // The field is cleared before Dispose runs, so a nested call sees null and does not
            // dispose the checker a second time.
            var checker = _currentChecker;
            if (checker != null)
            {
                _currentChecker = null;
                checker.Dispose();
            }
        }

        #endregion Event Handlers

        private bool _isInitializing;

        private readonly SyncTypeControlAdapter _syncTypeAdapter;

        #region Nested DescriptiveDisplayType Class

        /// <summary>
        /// View Component for MachineDisplayTypes
        /// </summary>
        private class DescriptiveDisplayType
        {
            /// <summary>
            /// A new Guid for each instance. Equals and GetHashCode ignore it.
            /// </summary>
            public Guid DisplayTypeId { get; private set; }

            private MachineDisplayType _displayType;
            public MachineDisplayType DisplayType
            {
                get { return _displayType; }
                set { _displayType = value; }
            }

            private string _displayTypeDesc;
            public string DisplayTypeDesc
            {
                get { return _displayTypeDesc; }
                set { _displayTypeDesc = value; }
            }

            public DescriptiveDisplayType(MachineDisplayType dt, string desc)
            {
                DisplayTypeId = Guid.NewGuid();

                DisplayType = dt;
                DisplayTypeDesc = desc;
            }

            public override bool Equals(object obj)
            {
                var displayType = obj as DescriptiveDisplayType;
                if (displayType == null) return false;

                // Reference equality is checked only after the type test, so a null or foreign
                // object returns false first.
                if (this == obj) return true;

                // Every settings-loaded entry shares MachineDisplayType.Generic, so
                // those entries are told apart by description as well. Legacy entries match on
                // type alone, so any description finds them, as the empty-description LG probe
                // above relies on.
                return DisplayType == MachineDisplayType.Generic ?
                           DisplayType == displayType.DisplayType && DisplayTypeDesc == displayType.DisplayTypeDesc :
                           DisplayType == displayType.DisplayType;
            }

            public override int GetHashCode()
            {
                // Matches Equals: legacy entries hash on type alone, so the probe in
                // UpdateDisplayPortEnablementHandler hashes like the entry it matches.
                return DisplayType == MachineDisplayType.Generic ?
                    ZalvaTro.Base.HashHelper.GetHashCode(DisplayType, DisplayTypeDesc) :
                    DisplayType.GetHashCode();
            }
        }

        #endregion

        private IContainer components = null;
        private ToolTip _toolTipDeploymentId;
        private ToolTip _toolTipIdleTimer;
        private ToolTip _toolTipComputerStatus;
        private GroupBox _multicastGroupBox;

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the checker and the components container (which holds the tooltips)
                // happens only on explicit disposal, before the base class cleans up.
                DisposeCurrentChecker();

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region  _multicastGroupBox

        private TextBox _multicastPortTextBox;
        private ComboBox _synchronizationRoleComboBox;
        private Label _portLabel;
        private Label _multicastIPAddressLabel;
        private Label _synchronizationRoleLabel;
        private TextBox _multicastIPAddressTextBox;
        private Label _ttlLabel;
        private NumericUpDown _multicastTtlNumericUpDown;

        #endregion

        #region RS-232 Fields

        private GroupBox _rs232GroupBox;
        private Label _displayIdLabel;
        private Label _displayPortLabel;
        private TextBox _displayPortTextBox;
        private Label _displayTypeLabel;
        private ComboBox _displayTypeComboBox;
        private TextBox _displayIdsTextBox;
        private Button _fontsButton;
        private ScreenFlushPropertiesControl _screenFlushProperties;


        #endregion


        /// <summary>
        /// Builds the layout. The RS-232 fields start disabled until a display type enables them.
        /// The port box takes at most 10 characters. TTL is limited to 1..255 with default 3. The
        /// fonts button sits below the screen-flush panel (239 + 157 = 396, button at 401), which
        /// is why Read shifts it up when that panel collapses.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            _toolTipDeploymentId = new System.Windows.Forms.ToolTip(components);
            _toolTipIdleTimer = new System.Windows.Forms.ToolTip(components);
            _toolTipComputerStatus = new System.Windows.Forms.ToolTip(components);
            _rs232GroupBox = new System.Windows.Forms.GroupBox();
            _displayIdsTextBox = new System.Windows.Forms.TextBox();
            _displayTypeLabel = new System.Windows.Forms.Label();
            _displayTypeComboBox = new System.Windows.Forms.ComboBox();
            _displayIdLabel = new System.Windows.Forms.Label();
            _displayPortLabel = new System.Windows.Forms.Label();
            _displayPortTextBox = new System.Windows.Forms.TextBox();
            _multicastGroupBox = new System.Windows.Forms.GroupBox();
            _multicastTtlNumericUpDown = new System.Windows.Forms.NumericUpDown();
            _ttlLabel = new System.Windows.Forms.Label();
            _multicastPortTextBox = new System.Windows.Forms.TextBox();
            _synchronizationRoleComboBox = new System.Windows.Forms.ComboBox();
            _portLabel = new System.Windows.Forms.Label();
            _multicastIPAddressLabel = new System.Windows.Forms.Label();
            _synchronizationRoleLabel = new System.Windows.Forms.Label();
            _multicastIPAddressTextBox = new System.Windows.Forms.TextBox();
            _fontsButton = new System.Windows.Forms.Button();
            _screenFlushProperties = new ScreenFlushPropertiesControl();
            _rs232GroupBox.SuspendLayout();
            _multicastGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(_multicastTtlNumericUpDown)).BeginInit();
            SuspendLayout();
            // 
            // _toolTipDeploymentId
            // 
            _toolTipDeploymentId.Active = false;
            // 
            // _rs232GroupBox
            // 
            _rs232GroupBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            _rs232GroupBox.Controls.Add(_displayIdsTextBox);
            _rs232GroupBox.Controls.Add(_displayTypeLabel);
            _rs232GroupBox.Controls.Add(_displayTypeComboBox);
            _rs232GroupBox.Controls.Add(_displayIdLabel);
            _rs232GroupBox.Controls.Add(_displayPortLabel);
            _rs232GroupBox.Controls.Add(_displayPortTextBox);
            _rs232GroupBox.Location = new System.Drawing.Point(6, 133);
            _rs232GroupBox.Name = "_rs232GroupBox";
            _rs232GroupBox.Size = new System.Drawing.Size(437, 100);
            _rs232GroupBox.TabIndex = 1;
            _rs232GroupBox.TabStop = false;
            _rs232GroupBox.Text = "RS-232";
            // 
            // _displayIdsTextBox
            // 
            _displayIdsTextBox.Enabled = false;
            _displayIdsTextBox.Location = new System.Drawing.Point(168, 71);
            _displayIdsTextBox.Name = "_displayIdsTextBox";
            _displayIdsTextBox.Size = new System.Drawing.Size(235, 20);
            _displayIdsTextBox.TabIndex = 5;
            _displayIdsTextBox.TextChanged += new System.EventHandler(DisplayIdsTextBox_TextChanged);
            // 
            // _displayTypeLabel
            // 
            _displayTypeLabel.AutoSize = true;
            _displayTypeLabel.Location = new System.Drawing.Point(6, 22);
            _displayTypeLabel.Name = "_displayTypeLabel";
            _displayTypeLabel.Size = new System.Drawing.Size(67, 13);
            _displayTypeLabel.TabIndex = 0;
            _displayTypeLabel.Text = "&Display type:";
            _displayTypeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // _displayTypeComboBox
            // 
            _displayTypeComboBox.FormattingEnabled = true;
            _displayTypeComboBox.Location = new System.Drawing.Point(168, 19);
            _displayTypeComboBox.Name = "_displayTypeComboBox";
            _displayTypeComboBox.Size = new System.Drawing.Size(235, 21);
            _displayTypeComboBox.TabIndex = 1;
            _displayTypeComboBox.SelectedValueChanged += new System.EventHandler(this.UpdateDisplayPortEnablementHandler);
            _displayTypeComboBox.EnabledChanged += new System.EventHandler(this.UpdateDisplayPortEnablementHandler);
            // 
            // _displayIdLabel
            // 
            _displayIdLabel.AutoSize = true;
            _displayIdLabel.Enabled = false;
            _displayIdLabel.Location = new System.Drawing.Point(6, 74);
            _displayIdLabel.Name = "_displayIdLabel";
            _displayIdLabel.Size = new System.Drawing.Size(63, 13);
            _displayIdLabel.TabIndex = 4;
            _displayIdLabel.Text = "Display &IDs:";
            _displayIdLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // _displayPortLabel
            // 
            _displayPortLabel.AutoSize = true;
            _displayPortLabel.Enabled = false;
            _displayPortLabel.Location = new System.Drawing.Point(6, 48);
            _displayPortLabel.Name = "_displayPortLabel";
            _displayPortLabel.Size = new System.Drawing.Size(29, 13);
            _displayPortLabel.TabIndex = 2;
            _displayPortLabel.Text = "&Port:";
            _displayPortLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // _displayPortTextBox
            // 
            _displayPortTextBox.Enabled = false;
            _displayPortTextBox.Location = new System.Drawing.Point(168, 45);
            _displayPortTextBox.MaxLength = 10;
            _displayPortTextBox.Name = "_displayPortTextBox";
            _displayPortTextBox.Size = new System.Drawing.Size(235, 20);
            _displayPortTextBox.TabIndex = 3;
            _displayPortTextBox.TextChanged += new System.EventHandler(OnStateChangedHandler);
            // 
            // _multicastGroupBox
            // 
            _multicastGroupBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            _multicastGroupBox.Controls.Add(_multicastTtlNumericUpDown);
            _multicastGroupBox.Controls.Add(_ttlLabel);
            _multicastGroupBox.Controls.Add(_multicastPortTextBox);
            _multicastGroupBox.Controls.Add(_synchronizationRoleComboBox);
            _multicastGroupBox.Controls.Add(_portLabel);
            _multicastGroupBox.Controls.Add(_multicastIPAddressLabel);
            _multicastGroupBox.Controls.Add(_synchronizationRoleLabel);
            _multicastGroupBox.Controls.Add(_multicastIPAddressTextBox);
            _multicastGroupBox.Location = new System.Drawing.Point(6, 2);
            _multicastGroupBox.Name = "_multicastGroupBox";
            _multicastGroupBox.Size = new System.Drawing.Size(437, 124);
            _multicastGroupBox.TabIndex = 0;
            _multicastGroupBox.TabStop = false;
            _multicastGroupBox.Text = "Multicast";
            // 
            // _multicastTtlNumericUpDown
            // 
            _multicastTtlNumericUpDown.Location = new System.Drawing.Point(169, 97);
            _multicastTtlNumericUpDown.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            _multicastTtlNumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            _multicastTtlNumericUpDown.Name = "_multicastTtlNumericUpDown";
            _multicastTtlNumericUpDown.Size = new System.Drawing.Size(50, 20);
            _multicastTtlNumericUpDown.TabIndex = 7;
            _multicastTtlNumericUpDown.Value = new decimal(new int[] { 3, 0, 0, 0 });
            _multicastTtlNumericUpDown.ValueChanged += new EventHandler(MulticastTtlNumericUpDown_valueChanged);
            // 
            // _ttlLabel
            // 
            _ttlLabel.AutoSize = true;
            _ttlLabel.Location = new System.Drawing.Point(6, 100);
            _ttlLabel.Name = "_ttlLabel";
            _ttlLabel.Size = new System.Drawing.Size(75, 13);
            _ttlLabel.TabIndex = 6;
            _ttlLabel.Text = "Multicast &TTL:";
            // 
            // _multicastPortTextBox
            // 
            _multicastPortTextBox.Location = new System.Drawing.Point(169, 71);
            _multicastPortTextBox.Name = "_multicastPortTextBox";
            _multicastPortTextBox.Size = new System.Drawing.Size(234, 20);
            _multicastPortTextBox.TabIndex = 5;
            _multicastPortTextBox.TextChanged += new System.EventHandler(this.MulticastPortTextBox_TextChanged);
            // 
            // _synchronizationRoleComboBox
            // 
            _synchronizationRoleComboBox.Location = new System.Drawing.Point(169, 19);
            _synchronizationRoleComboBox.Name = "_synchronizationRoleComboBox";
            _synchronizationRoleComboBox.Size = new System.Drawing.Size(234, 21);
            _synchronizationRoleComboBox.TabIndex = 1;
            // 
            // _portLabel
            // 
            _portLabel.AutoSize = true;
            _portLabel.Location = new System.Drawing.Point(6, 74);
            _portLabel.Name = "_portLabel";
            _portLabel.Size = new System.Drawing.Size(73, 13);
            _portLabel.TabIndex = 4;
            _portLabel.Text = "Multicast p&ort:";
            // 
            // _multicastIPAddressLabel
            // 
            _multicastIPAddressLabel.AutoSize = true;
            _multicastIPAddressLabel.Location = new System.Drawing.Point(6, 48);
            _multicastIPAddressLabel.Name = "_multicastIPAddressLabel";
            _multicastIPAddressLabel.Size = new System.Drawing.Size(105, 13);
            _multicastIPAddressLabel.TabIndex = 2;
            _multicastIPAddressLabel.Text = "Multicast IP address:";
            // 
            // _synchronizationRoleLabel
            // 
            _synchronizationRoleLabel.AutoSize = true;
            _synchronizationRoleLabel.Location = new System.Drawing.Point(6, 22);
            _synchronizationRoleLabel.Name = "_synchronizationRoleLabel";
            _synchronizationRoleLabel.Size = new System.Drawing.Size(105, 13);
            _synchronizationRoleLabel.TabIndex = 0;
            _synchronizationRoleLabel.Text = "&Synchronization role:";
            // 
            // _multicastIPAddressTextBox
            // 
            _multicastIPAddressTextBox.Location = new System.Drawing.Point(169, 45);
            _multicastIPAddressTextBox.Name = "_multicastIPAddressTextBox";
            _multicastIPAddressTextBox.Size = new System.Drawing.Size(234, 20);
            _multicastIPAddressTextBox.TabIndex = 3;
            _multicastIPAddressTextBox.TextChanged += new System.EventHandler(this.MulticastAddressTextBox_TextChanged);
            // 
            // _fontsButton
            // 
            _fontsButton.Location = new System.Drawing.Point(6, 401);
            _fontsButton.Margin = new System.Windows.Forms.Padding(2);
            _fontsButton.Name = "_fontsButton";
            _fontsButton.Size = new System.Drawing.Size(69, 23);
            _fontsButton.TabIndex = 4;
            _fontsButton.Text = "&Fonts";
            _fontsButton.UseVisualStyleBackColor = true;
            _fontsButton.Click += new System.EventHandler(this.FontsButton_Click);
            // 
            // _screenFlushProperties
            // 
            _screenFlushProperties.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            _screenFlushProperties.IsDefaultContent = false;
            _screenFlushProperties.IsReadOnly = false;
            _screenFlushProperties.Location = new System.Drawing.Point(6, 239);
            _screenFlushProperties.Name = "_screenFlushProperties";
            _screenFlushProperties.Size = new System.Drawing.Size(438, 157);
            _screenFlushProperties.TabIndex = 2;
            _screenFlushProperties.StateChanged += new System.EventHandler(this.ScreenFlushProperties_StateChanged);
            // 
            // MachineAdvancedPropertiesControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(_screenFlushProperties);
            Controls.Add(_fontsButton);
            Controls.Add(_rs232GroupBox);
            Controls.Add(_multicastGroupBox);
            Name = "MachineAdvancedPropertiesControl";
            Size = new System.Drawing.Size(462, 432);
            _rs232GroupBox.ResumeLayout(false);
            _rs232GroupBox.PerformLayout();
            _multicastGroupBox.ResumeLayout(false);
            _multicastGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(_multicastTtlNumericUpDown)).EndInit();
            ResumeLayout(false);

        }
        #endregion
    }
}
