/*
 * Lets the user build an ordered list of player commands, set each one's command type, time to
 * live and attributes, and load or save the list as an XML file. A BindingList of metadata items
 * backs the list box. When the selection moves, the editor controls are first written back into
 * the previously shown item (_selectedItem), then filled from the new selection. Three flags stop
 * event handlers from re-entering while controls are filled, while an item is written back, or
 * while the whole list is replaced. OK and Save are enabled only when the list is non-empty and
 * every item has a command type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using ContentManager.DataModel;
using ContentManager.UI.Forms;
using ContentManager.UI.Forms.Controls;
using ContentManager.UI.Forms.Variables;
using ContentManager.UI.Properties;
using ContentManager.Util;
using PlayerCommand = ContentManager.DataModel.PlayerCommand;

namespace ContentManager.UI.Commands;

public class SelectCommandDialog : Form
{
    /// <summary>
    /// Wraps _commandNameComboBox; its SupportedCommands set is read again by SetCommandMetadata to
    /// drop unsupported items.
    /// </summary>
    private PlayerCommandComboBox _commandNameComboBoxData;
    /// <summary>
    /// Item the editor controls currently show; kept apart from SelectedItem because, when
    /// SelectedValueChanged fires, the list box already points at the new item while the controls
    /// still hold the old one's values.
    /// </summary>
    private PlayerCommandMetadata? _selectedItem;

    /// <summary>
    /// Data source of the list box, so adding or removing items here updates the list box through
    /// binding.
    /// </summary>
    private readonly BindingList<PlayerCommandMetadata> _commandItems = new();
    /// <summary>
    /// Command types that assigned commands are matched against; built once in the constructor.
    /// </summary>
    private readonly PlayerCommandType[] _allCommands;
    /// <summary>
    /// Set while UpdateSelectedCommand writes an item back, so events raised by ResetItem do not
    /// re-run the selection or combo-box handlers.
    /// </summary>
    private bool _updatingSelectedCommand;
    /// <summary>
    /// Set while PopulateCommandControls fills the controls, so the combo-box change it causes is
    /// not treated as a user edit.
    /// </summary>
    private bool _populatingCommandControls;
    /// <summary>
    /// Set while SetCommandMetadata replaces the list, so CheckSuggestedAttributes leaves the
    /// attributes of the loaded items alone.
    /// </summary>
    private bool _settingCommandsManually;

    /// <summary>
    /// Used as both the default extension and the file filter in the load and save dialogs.
    /// </summary>
    private const string CommandListExt = ".xml";

    private IContainer? components;
    private Button _cancelButton;
    private Button _okButton;
    private SplitContainer _splitContainer;
    private Button _removeButton;
    private Button _addButton;
    private ListBox _commandListBox;
    private Label _attributesLabel;
    private VariablesControl _attributesControl;
    private ComboBox _commandNameComboBox;
    private Label _commandNameLabel;
    private Button _loadButton;
    private Button _saveButton;
    private TimeSpanControl _timeToLiveControl;
    private Label _timeToLiveLabel;
    
    /// <summary>
    /// Constructs a dialog box to select commands to send to the device.
    /// </summary>
    /// <param name="supportedCommands">The commands supported by the player.</param>
    public SelectCommandDialog(ISet<string> supportedCommands)
    {
        // Must run first because every following step uses the designer-created controls; commands
        // excluded from _allCommands below can never be matched by the Commands setter.
        InitializeComponent();

        // the SetHotSpots commands not supported by DZ3
        _allCommands = PlayerCommand.AllCommands().Where(c => c.CommandName != "SetHotSpots" && c.Type != typeof(PlayerCommandUpdateProgressiveData)).ToArray();

        _commandNameComboBoxData = new PlayerCommandComboBox(_commandNameComboBox) {
            CanSelectNone = true,
            SupportedCommands = supportedCommands
        };
        // With the list still empty, PopulateCommandControls hides the editor controls and shows
        // the hint text.
        InitializeCommandListBox();
        PopulateCommandControls();
    }
    
    private void InitializeCommandListBox()
    {
        _commandListBox.BeginUpdate();
        _commandListBox.DataSource = _commandItems; // should ideally be sorted, but have some workaround for add.
        // The list box shows each item's Description; after edits, ResetItem in
        // UpdateSelectedCommand is what refreshes that text.
        _commandListBox.ValueMember = nameof(PlayerCommandMetadata.CommandType);
        _commandListBox.DisplayMember = nameof(PlayerCommandMetadata.Description);
        _commandListBox.EndUpdate();
    }
    
    /// <summary>
    /// A user pick of a command type rebuilds the attribute set, stores the controls into the item
    /// and rechecks OK; skipped while controls are being filled or an item written back.
    /// </summary>
    private void _commandNameComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (!_populatingCommandControls && !_updatingSelectedCommand)
        {
            CheckSuggestedAttributes();
            // The selection has not moved here, so the current list-box item is the one being
            // edited.
            UpdateSelectedCommand((PlayerCommandMetadata?) _commandListBox.SelectedItem);
            CheckOkButton();
        }
    }

    /// <summary>
    /// OK and Save share one rule; for example, two items where the second has a null CommandType
    /// leave both buttons disabled.
    /// </summary>
    private void CheckOkButton()
    {
        bool isOk;
        
        // Items mirrors _commandItems through binding, so an empty list disables both buttons.
        if (_commandListBox.Items.Count == 0)
        {
            isOk = false;
        }
        else
        {
            isOk = true;
            foreach (var item in _commandItems)
            {
                if (item.CommandType == null)
                {
                    isOk = false;
                    break;
                }
            }
        }

        _okButton.Enabled = _saveButton.Enabled = isOk;
    }

    /// <summary>
    /// Returns early during list replacement, and leaves the controls unchanged when no command
    /// type is selected.
    /// </summary>
    private void CheckSuggestedAttributes()
    {
        if (_settingCommandsManually)
        {
            return;
        }
        
        var commandType = _commandNameComboBoxData.SelectedCommandType;
        if (commandType != null)
        {
            // Values already typed for a suggested property are kept. Attributes that are not
            // suggested Explicit entries are dropped from the result.
            var attr = _attributesControl.Variables; // may contain some defaults.
            var suggestedAttributes = commandType.SuggestedAttributes;
            // Event.Comparer decides name equality for the rebuilt set; the lookup into attr uses
            // attr's own comparer.
            IDictionary<string, string> propertyDefaults = new Dictionary<string, string>(Event.Comparer);
            if (suggestedAttributes != null)
            {
                foreach (var sa in suggestedAttributes)
                {
                    if (sa.Kind == SuggestedAttributeKind.Explicit)
                    {
                        if (!attr.TryGetValue(sa.Name, out var defaultValue))
                        {
                            defaultValue = sa.Value; // use the join of the defined defaults if there is no current default.
                        }

                        // Example: controls hold {A=1, B=2} and the type suggests Explicit A=x and
                        // C=y, so the result is {A=1, C=y} and B is dropped.
                        propertyDefaults[sa.Name] = defaultValue;
                    }
                }
            }

            // Only the controls change here; the combo handler's UpdateSelectedCommand call then
            // copies them into the item.
            _attributesControl.Variables = propertyDefaults;
        }
    }
    
    /// <summary>
    /// The getter builds a fresh command from each item on every read, in list order; the setter
    /// replaces the whole list.
    /// </summary>
    public IList<PlayerCommand> Commands
    {
        get
        {
            var list = new List<PlayerCommand>(_commandItems.Count);
            foreach (var item in _commandItems)
            {
                list.Add(item.CreateCommand());
            }
            return list;
        }
        set
        {
            List<PlayerCommandMetadata>? commandMetadataList;
            if (value == null)
            {
                // A null value clears the list.
                commandMetadataList = null;
            }
            else
            {
                commandMetadataList = new List<PlayerCommandMetadata>(value.Count);
                foreach (var command in value)
                {
                    // Commands with no matching type are skipped silently; the warning in
                    // SetCommandMetadata counts only the list built here.
                    var type = PlayerCommand.FindType(_allCommands, command);
                    if (type != null)
                    {
                        // Only Attributes are copied from the command; TimeToLive keeps whatever
                        // the metadata constructor gives it.
                        var metadata = new PlayerCommandMetadata(type) {
                            Attributes = command.Attributes
                        };
                        commandMetadataList.Add(metadata);
                    }
                }
            }
            SetCommandMetadata(commandMetadataList);
        }
    }

    /// <summary>
    /// Clearing _selectedItem first makes the write-back in HandleSelectedValueChanged a no-op, so
    /// stale control values are not copied into any item.
    /// </summary>
    private void SetCommandMetadata(IList<PlayerCommandMetadata>? value)
    {
        _settingCommandsManually = true;
        try
        {
            _selectedItem = null;
            _commandListBox.BeginUpdate();
            _commandItems.Clear();
            if (value != null)
            {
                foreach (var item in value)
                {
                    if (_commandNameComboBoxData.SupportedCommands.Contains(item.CommandName))
                    {
                        _commandItems.Add(item);
                    }
                }

                // Example: three items given, one unsupported, so Count is 2 and the warning
                // appears.
                if (_commandItems.Count < value.Count)
                {
                    MessageBox.Show("One or more unsupported commands were not loaded.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

            }
        
            // Selects the first item, or nothing when the list ended up empty.
            _commandListBox.SelectedIndex = _commandItems.Count == 0 ? -1 : 0;
            _commandListBox.EndUpdate();
            // Called directly so the controls show the new selection even if setting SelectedIndex
            // raised no change event.
            HandleSelectedValueChanged();
        }
        finally
        {
            _settingCommandsManually = false;
        }
    }

    private void _commandListBox_SelectedValueChanged(object sender, EventArgs e)
    {
        HandleSelectedValueChanged();
    }

    /// <summary>
    /// Order matters: storing the old item's edits must precede filling the controls, or those
    /// edits would be overwritten and lost.
    /// </summary>
    private void HandleSelectedValueChanged()
    {
        if (!_updatingSelectedCommand)
        {
            UpdateSelectedCommand(_selectedItem);
            PopulateCommandControls();
            _selectedItem = (PlayerCommandMetadata?) _commandListBox.SelectedItem;
        }
    }

    private void PopulateCommandControls()
    {
        _populatingCommandControls = true;
        try
        {
            var item = (PlayerCommandMetadata?) _commandListBox.SelectedItem;
            // The editor controls are shown only while an item is selected.
            _commandNameLabel.Visible = _commandNameComboBox.Visible = _attributesControl.Visible = _timeToLiveLabel.Visible = _timeToLiveControl.Visible = item != null;
        
            if (item == null)
            {
                _commandNameComboBoxData.SelectedCommandType = null;
                _attributesControl.Variables = null;

                // With no selection the label fills the right panel and acts as a centred hint.
                _attributesLabel.Text = "Add command using the + button below the list.";
                _attributesLabel.AutoSize = false;
                _attributesLabel.Dock = DockStyle.Fill;
                _attributesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                _timeToLiveControl.Value = PlayerCommandMetadata.DefaultTimeToLive;
            }
            else
            {
                _commandNameComboBoxData.SelectedCommandType = item.CommandType;
                _attributesControl.Variables = item.Attributes;
                _attributesLabel.Text = "&Attributes";
                _attributesLabel.AutoSize = true;
                _attributesLabel.Dock = DockStyle.None;
                _attributesLabel.TextAlign = System.Drawing.ContentAlignment.TopLeft;
                _timeToLiveControl.Value = item.TimeToLive;
            }
        }
        finally
        {
            // Cleared in finally so a failure while filling controls cannot leave the combo
            // handler disabled.
            _populatingCommandControls = false;
        }
        
        // Remove is enabled only when something is selected.
        _removeButton.Enabled = _commandListBox.SelectedIndex >= 0;
        CheckOkButton();
    }

    /// <summary>
    /// Copies command type, TTL and attributes from the controls into the item; a null item is
    /// ignored.
    /// </summary>
    private void UpdateSelectedCommand(PlayerCommandMetadata? item)
    {
        if (item != null)
        {
            _updatingSelectedCommand = true;
            try
            {
                item.CommandType = _commandNameComboBoxData.SelectedCommandType;
                item.TimeToLive = _timeToLiveControl.Value;
                item.Attributes = _attributesControl.Variables;

                // helps make sure the right value displays if the item is the same and at the end of the list with updated data.
                var index = _commandItems.IndexOf(item);
                if (index >= 0)
                {
                    // ResetItem raises a list-changed notification so the list box redraws that
                    // item's Description.
                    _commandItems.ResetItem(index);
                }
            }
            finally
            {
                _updatingSelectedCommand = false;
            }
        }
    }

    private void _addButton_Click(object sender, EventArgs e)
    {
        AddCommand();
    }

    /// <summary>
    /// Appends a new item at the end and selects it; with no earlier selection the handler is
    /// invoked directly so the editor controls appear for it.
    /// </summary>
    private void AddCommand()
    {
        var oldItem = (PlayerCommandMetadata?) _commandListBox.SelectedItem;
        
        var item = new PlayerCommandMetadata();
        _commandItems.Add(item); // cannot sort due to binding error.
        
        _commandListBox.SelectedItem = item;
        if (oldItem == null)
        {
            HandleSelectedValueChanged();
        }
    }

    private void _removeButton_Click(object sender, EventArgs e)
    {
        RemoveSelectedCommand();
    }

    /// <summary>
    /// If the removed item is still _selectedItem, a later write-back only changes that detached
    /// object, and IndexOf returns -1 so ResetItem is skipped.
    /// </summary>
    private void RemoveSelectedCommand()
    {
        var item = (PlayerCommandMetadata?) _commandListBox.SelectedItem;
        if (item != null)
        {
            _commandItems.Remove(item);
            CheckOkButton();
        }
    }

    private void _loadButton_Click(object sender, EventArgs e)
    {
        // Stores pending edits first, so they stay in the item even if the file dialog is
        // cancelled.
        UpdateSelectedCommand(_selectedItem);
        LoadFromFile();
    }
    
    private void LoadFromFile()
    {
        using (var ofd = new OpenFileDialog())
        {
            ofd.AddExtension = false;
            ofd.CheckFileExists = true;
            ofd.CheckPathExists = true;
            ofd.DefaultExt = CommandListExt;
            ofd.Filter = $"Command Lists (*{CommandListExt})|*{CommandListExt}|All Files (*.*)|*.*";
            ofd.FilterIndex = 0;
            ofd.Multiselect = false;
            ofd.ShowReadOnly = false;
            ofd.Title = "Open Command List";
            if (DialogResult.OK.Equals(ofd.ShowDialog()))
            {
                LoadFromFile(ofd.FileName);
            }
        }
    }

    /// <summary>
    /// Each loaded item gets its command type resolved against _allCommands and its attributes
    /// decrypted before the list is replaced; an exception here shows a message instead of
    /// propagating.
    /// </summary>
    private void LoadFromFile(string path)
    {
        try
        {
            var serializer = new XmlSerializer<List<PlayerCommandMetadata>>();
            var commandItems = serializer.FromFile(path, null);
            foreach (var commandItem in commandItems)
            {
                commandItem.FixUpCommandType(_allCommands);
                PlayerCommand.DecryptAttributes(commandItem);
            }
            SetCommandMetadata(commandItems);
        }
        catch (Exception ex)
        {
            MessageBox.Show("An error occured loading the command list:\n\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
    
    private void _saveButton_Click(object sender, EventArgs e)
    {
        // Save serializes _commandItems, so the edits still in the controls must be stored first.
        UpdateSelectedCommand(_selectedItem);
        SaveToFile();
    }

    private void SaveToFile()
    {
        using (var sfd = new SaveFileDialog())
        {
            sfd.AddExtension = true;
            sfd.CheckFileExists = false;
            sfd.CheckPathExists = false;
            sfd.CreatePrompt = false;
            sfd.DefaultExt = CommandListExt;
            sfd.Filter = $"Command Lists (*{CommandListExt})|*{CommandListExt}|All Files (*.*)|*.*";
            sfd.FilterIndex = 0;
            sfd.OverwritePrompt = true;
            sfd.Title = "Save Command List As";
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                SaveToFile(sfd.FileName);
            }
        }
    }

    private void SaveToFile(string path)
    {
        try
        {
            var serializer = new XmlSerializer<List<PlayerCommandMetadata>>();
            // do the encryption on copies.
            var commandItemsCopy = new List<PlayerCommandMetadata>(_commandItems.Select(ci => ci.Clone()));
            foreach (var commandItem in commandItemsCopy)
            {
                PlayerCommand.EncryptAttributes(commandItem);
            }
            serializer.ToFile(new List<PlayerCommandMetadata>(commandItemsCopy), path, null);
        }
        catch (Exception ex)
        {
            MessageBox.Show("An error occured saving the command list:\n\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
    
    /// <summary>
    /// The button's DialogResult closes the dialog with OK once this handler returns.
    /// </summary>
    private void _okButton_Click(object sender, EventArgs e)
    {
        // make sure we update the current command if the OK button is pushed while the current command is active;
        // lost focus event doesn't happen in this case.
        UpdateSelectedCommand(_selectedItem);
    }

    /// <summary>
    /// Disposes designer-owned components before the base form cleans up its controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the layout: list with + and - buttons in the left split panel, editor controls in the
    /// right, and OK and Cancel as the form's accept and cancel buttons; it also wires every event
    /// handler used above.
    /// </summary>
    private void InitializeComponent()
    {
        _cancelButton = new Button();
        _okButton = new Button();
        _splitContainer = new SplitContainer();
        _removeButton = new Button();
        _addButton = new Button();
        _commandListBox = new ListBox();
        _attributesLabel = new Label();
        _commandNameLabel = new Label();
        _loadButton = new Button();
        _saveButton = new Button();
        _timeToLiveLabel = new Label();
        _timeToLiveControl = new TimeSpanControl();
        _attributesControl = new VariablesControl();
        _commandNameComboBox = new ComboBox();
        ((ISupportInitialize) _splitContainer).BeginInit();
        _splitContainer.Panel1.SuspendLayout();
        _splitContainer.Panel2.SuspendLayout();
        _splitContainer.SuspendLayout();
        SuspendLayout();
        // 
        // _cancelButton
        // 
        _cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        _cancelButton.DialogResult = DialogResult.Cancel;
        _cancelButton.Location = new System.Drawing.Point(368, 364);
        _cancelButton.Name = "_cancelButton";
        _cancelButton.Size = new System.Drawing.Size(75, 23);
        _cancelButton.TabIndex = 21;
        _cancelButton.Text = "Cancel";
        _cancelButton.UseVisualStyleBackColor = true;
        // 
        // _okButton
        // 
        _okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        _okButton.DialogResult = DialogResult.OK;
        _okButton.Location = new System.Drawing.Point(287, 364);
        _okButton.Name = "_okButton";
        _okButton.Size = new System.Drawing.Size(75, 23);
        _okButton.TabIndex = 20;
        _okButton.Text = "OK";
        _okButton.UseVisualStyleBackColor = true;
        _okButton.Click += _okButton_Click;
        // 
        // _splitContainer
        // 
        _splitContainer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        _splitContainer.Location = new System.Drawing.Point(12, 12);
        _splitContainer.Name = "_splitContainer";
        _splitContainer.Panel1.Controls.Add(_removeButton);
        _splitContainer.Panel1.Controls.Add(_addButton);
        _splitContainer.Panel1.Controls.Add(_commandListBox);
        _splitContainer.Panel2.Controls.Add(_timeToLiveControl);
        _splitContainer.Panel2.Controls.Add(_timeToLiveLabel);
        _splitContainer.Panel2.Controls.Add(_attributesLabel);
        _splitContainer.Panel2.Controls.Add(_attributesControl);
        _splitContainer.Panel2.Controls.Add(_commandNameComboBox);
        _splitContainer.Panel2.Controls.Add(_commandNameLabel);
        _splitContainer.Size = new System.Drawing.Size(431, 346);
        _splitContainer.SplitterDistance = 143;
        _splitContainer.TabIndex = 0;
        // 
        // _removeButton
        // 
        _removeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        _removeButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        _removeButton.Location = new System.Drawing.Point(29, 317);
        _removeButton.Margin = new Padding(0, 3, 3, 3);
        _removeButton.Name = "_removeButton";
        _removeButton.Size = new System.Drawing.Size(26, 26);
        _removeButton.TabIndex = 2;
        _removeButton.Text = "-";
        _removeButton.UseVisualStyleBackColor = true;
        _removeButton.Click += _removeButton_Click;
        // 
        // _addButton
        // 
        _addButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        _addButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        _addButton.Location = new System.Drawing.Point(3, 317);
        _addButton.Margin = new Padding(3, 3, 0, 3);
        _addButton.Name = "_addButton";
        _addButton.Size = new System.Drawing.Size(26, 26);
        _addButton.TabIndex = 1;
        _addButton.Text = "+";
        _addButton.UseVisualStyleBackColor = true;
        _addButton.Click += _addButton_Click;
        // 
        // _commandListBox
        // 
        _commandListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        _commandListBox.FormattingEnabled = true;
        _commandListBox.IntegralHeight = false;
        _commandListBox.Location = new System.Drawing.Point(3, 3);
        _commandListBox.Name = "_commandListBox";
        _commandListBox.Size = new System.Drawing.Size(137, 311);
        _commandListBox.TabIndex = 0;
        _commandListBox.SelectedValueChanged += _commandListBox_SelectedValueChanged;
        // 
        // _attributesLabel
        // 
        _attributesLabel.AutoSize = true;
        _attributesLabel.Location = new System.Drawing.Point(3, 65);
        _attributesLabel.Name = "_attributesLabel";
        _attributesLabel.Size = new System.Drawing.Size(54, 13);
        _attributesLabel.TabIndex = 12;
        _attributesLabel.Text = "&Attributes:";
        // 
        // _commandNameLabel
        // 
        _commandNameLabel.AutoSize = true;
        _commandNameLabel.Location = new System.Drawing.Point(3, 5);
        _commandNameLabel.Name = "_commandNameLabel";
        _commandNameLabel.Size = new System.Drawing.Size(57, 13);
        _commandNameLabel.TabIndex = 10;
        _commandNameLabel.Text = "&Command:";
        // 
        // _loadButton
        // 
        _loadButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        _loadButton.Location = new System.Drawing.Point(12, 364);
        _loadButton.Name = "_loadButton";
        _loadButton.Size = new System.Drawing.Size(75, 23);
        _loadButton.TabIndex = 10;
        _loadButton.Text = "&Load...";
        _loadButton.UseVisualStyleBackColor = true;
        _loadButton.Click += _loadButton_Click;
        // 
        // _saveButton
        // 
        _saveButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        _saveButton.Location = new System.Drawing.Point(93, 364);
        _saveButton.Name = "_saveButton";
        _saveButton.Size = new System.Drawing.Size(75, 23);
        _saveButton.TabIndex = 11;
        _saveButton.Text = "&Save...";
        _saveButton.UseVisualStyleBackColor = true;
        _saveButton.Click += _saveButton_Click;
        // 
        // _timeToLiveLabel
        // 
        _timeToLiveLabel.AutoSize = true;
        _timeToLiveLabel.Location = new System.Drawing.Point(3, 32);
        _timeToLiveLabel.Name = "_timeToLiveLabel";
        _timeToLiveLabel.Size = new System.Drawing.Size(93, 13);
        _timeToLiveLabel.TabIndex = 14;
        _timeToLiveLabel.Text = "&Time to live (TTL):";
        // 
        // _timeToLiveControl
        // 
        _timeToLiveControl.AutoSize = true;
        _timeToLiveControl.IncludeDays = true;
        _timeToLiveControl.Location = new System.Drawing.Point(106, 29);
        _timeToLiveControl.Name = "_timeToLiveControl";
        _timeToLiveControl.Size = new System.Drawing.Size(175, 20);
        _timeToLiveControl.TabIndex = 15;
        // 
        // _attributesControl
        // 
        _attributesControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        _attributesControl.CanEditObjects = false;
        _attributesControl.Level = null;
        _attributesControl.Location = new System.Drawing.Point(6, 81);
        _attributesControl.MaskPasswords = true;
        _attributesControl.Name = "_attributesControl";
        _attributesControl.Size = new System.Drawing.Size(275, 262);
        _attributesControl.TabIndex = 13;
        // 
        // _commandNameComboBox
        // 
        _commandNameComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        _commandNameComboBox.DropDownStyle = ComboBoxStyle.DropDown;
        _commandNameComboBox.FormattingEnabled = true;
        _commandNameComboBox.Location = new System.Drawing.Point(65, 2);
        _commandNameComboBox.Margin = new Padding(2);
        _commandNameComboBox.Name = "_commandNameComboBox";
        _commandNameComboBox.Size = new System.Drawing.Size(217, 21);
        _commandNameComboBox.TabIndex = 11;
        _commandNameComboBox.SelectedIndexChanged += _commandNameComboBox_SelectedIndexChanged;
        // 
        // SelectCommandDialog
        // 
        AcceptButton = _okButton;
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = _cancelButton;
        ClientSize = new System.Drawing.Size(455, 399);
        Controls.Add(_saveButton);
        Controls.Add(_loadButton);
        Controls.Add(_splitContainer);
        Controls.Add(_okButton);
        Controls.Add(_cancelButton);
        Icon = Resources.ContentManagerClient;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "SelectCommandDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Select Commands";
        _splitContainer.Panel1.ResumeLayout(false);
        _splitContainer.Panel2.ResumeLayout(false);
        _splitContainer.Panel2.PerformLayout();
        ((ISupportInitialize) _splitContainer).EndInit();
        _splitContainer.ResumeLayout(false);
        ResumeLayout(false);
    }
}
