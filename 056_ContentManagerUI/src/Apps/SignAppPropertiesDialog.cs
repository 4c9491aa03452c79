/*
 * A modal dialog that shows a SignApp's manifest details read-only and lets the user edit its URL,
 * suggested recurrence, conditions, variables, update interval, reader ID settings, logging flag
 * and access control list. Callers build it with a data helper and player context, call Read to
 * fill the controls, show the dialog, then call Write to copy the edited values back. The
 * suggested recurrence is kept in a field, so edits reach the app only through Write. The Security
 * tab is shown only for a secured store and an administrator user. The OK button is enabled only
 * while the URL control reports a valid state.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ContentManager.Services;
using ContentManager.UI.Forms;
using ContentManager.UI.PropertyControls;
using ContentManager.UI.Properties;
using ContentManager.UI.Schedules;
using ContentManager.UI.Subjects;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.Apps
{
	public class SignAppPropertiesDialog : Form
	{
        /// <summary>
        /// Rebuilt on each ReadAccessControlList call for secured administrator sessions and null
        /// otherwise; whether it is null decides both the Security tab's visibility and whether
        /// Write saves an ACL.
        /// </summary>
        AccessControlListEditor _aclEditor;
        IDataProviderHelper _dataHelper;
        IPlayerContext _context;

		/// <summary>
		/// Chains to the private constructor so the designer controls exist before the context and
		/// file settings are pushed into them.
		/// </summary>
		public SignAppPropertiesDialog(IDataProviderHelper dataHelper, IPlayerContext context) : this()
		{
            DataHelper = dataHelper;
            _context = context;
		    _appUrlControl.Context = context;

            // Replaces the empty filter set in InitializeComponent with the filter and extensions
            // registered for SignApp.
            _appUrlControl.FileDialogFilter = ContentDescriptor.FileDialogFilter(typeof (SignApp));
            _appUrlControl.ValidExtensions = ContentDescriptor.ValidFileExtensions(typeof (SignApp));

		    _variablesPropertiesControl.Context = context;
		}


        /// <summary>
        /// Working copy of the recurrence; null means none and shows as empty text.
        /// </summary>
        Recurrence _suggestedRecurrence = new Recurrence();

		SignAppPropertiesDialog()
		{
			InitializeComponent();

			AcceptButton = _okButton;
			CancelButton = _cancelButton;
		}

		/// <summary>
		/// Runs at the end of Read and on every URL control state change.
		/// </summary>
		void CheckValidity()
		{
			bool valid = _appUrlControl.IsValid;
			_okButton.Enabled = valid;
		}

		void UpdateRecurrenceControl()
		{
			_recurrenceTextBox.Text = _suggestedRecurrence == null ? String.Empty : _suggestedRecurrence.ToString();
		}

		public void Read(SignApp app)
		{
			_nameTextBox.Text = app.Name;
			_versionTextBox.Text = app.Manifest.Version;
			_descriptionTextBox.Text = app.Description;
			// Each manifest list is joined with ", ", and a null list shows as empty text; for
			// example, tags ["a","b"] display as "a, b".
			_tagsTextBox.Text = app.Manifest.Tags == null ? string.Empty : String.Join(", ", app.Manifest.Tags);
			_resolutionsTextBox.Text = app.Manifest.SupportedResolutions == null ? string.Empty : String.Join<SupportedResolution>(", ", app.Manifest.SupportedResolutions);
			_aspectRatiosTextBox.Text = app.Manifest.SupportedAspectRatios == null ? string.Empty : String.Join<SupportedAspectRatio>(", ", app.Manifest.SupportedAspectRatios);
			_hardwareTextBox.Text = app.Manifest.SupportedHardware == null ? string.Empty : String.Join(", ", app.Manifest.SupportedHardware);
			_platformsTextBox.Text = app.Manifest.SupportedPlatforms == null ? string.Empty : String.Join(", ", app.Manifest.SupportedPlatforms);
			_verticalIndustriesTextBox.Text = app.Manifest.VerticalIndustries == null ? string.Empty : String.Join(", ", app.Manifest.VerticalIndustries);

            // A missing DynamicUrl becomes a new one with DeploymentBehavior.Once, and Write then
            // assigns that object to the app.
            _appUrlControl.DynamicUrl = app.DynamicUrl ?? new DynamicUrl(DeploymentBehavior.Once);
			// Cloned so recurrence edits do not touch the app's own object before Write;
			// cancelling leaves the app unchanged.
			_suggestedRecurrence = app.SuggestedRecurrence == null ? null : (Recurrence)app.SuggestedRecurrence.Clone();
			UpdateRecurrenceControl();
            ReadAccessControlList(app);
            _conditionPropertiesControl.Read(app, DataHelper);
		    _variablesPropertiesControl.Read(app, DataHelper);
		    _readerIdTextBox.Text = app.BarCodesText;
		    _isReaderIdRegularExpressionCheckBox.Checked = app.IsBarCodeRegularExpression;
		    _updatablePropertiesControl.UpdateInterval = app.UpdateInterval;
            _isLoggedCheckBox.Checked = app.IsLogged;
			CheckValidity();
		}

		/// <summary>
		/// Copies back only the editable values; name, description and manifest fields are never
		/// written.
		/// </summary>
		public void Write(SignApp app)
		{
            app.DynamicUrl = _appUrlControl.DynamicUrl;
			app.SuggestedRecurrence = _suggestedRecurrence;
            WriteAccessControlList(app);
            _conditionPropertiesControl.Write(app);
		    _variablesPropertiesControl.Write(app);
            app.BarCodesText = _readerIdTextBox.Text;
            app.IsBarCodeRegularExpression = _isReaderIdRegularExpressionCheckBox.Checked;
            app.UpdateInterval = _updatablePropertiesControl.UpdateInterval;
            app.IsLogged = _isLoggedCheckBox.Checked;
		}

		/// <summary>
		/// The form's own delete button is hidden because the dialog has a separate one. The field
		/// changes only when the form returns OK.
		/// </summary>
		void RecurrenceButton_Click(object sender, EventArgs e)
		{
			using (RecurrenceForm recurrenceForm = new RecurrenceForm() { ShowDeleteButton = false, Recurrence = _suggestedRecurrence })
				if (recurrenceForm.ShowDialog() == DialogResult.OK)
				{
					_suggestedRecurrence = recurrenceForm.Recurrence;
					UpdateRecurrenceControl();
				}
		}


		/// <summary>
		/// The Contains check keeps repeated Read calls from adding the Security page twice.
		/// </summary>
		void SetSecurityTabPageVisible(bool value)
		{
			if(value)
			{
				if (!_tabControl.TabPages.Contains(_securityTabPage))
					_tabControl.TabPages.Add(_securityTabPage);            
			}
			else
			{
				_tabControl.TabPages.Remove(_securityTabPage);
			}
		}
        public IDataProviderHelper DataHelper
        {
            get
            {
                return _dataHelper;
            }
            set
            {
                _dataHelper = value;
            }
        }
        public IPlayerContext Context
        {
            get
            {
                return _context;
            }
            set
            {
                _context = value;
            }
        }

        public void ReadAccessControlList(SignApp app)
        {
            IDataLookupHelper dataHelper = DataHelper;

            // Any other session gets no editor and no Security tab.
            if (dataHelper.IsSecured && dataHelper.IsAdministrator)
            {
                // The previous editor is removed and disposed so repeated Read calls do not stack
                // editors on the page.
                if (_aclEditor != null)
                {
                    _securityTabPage.Controls.Remove(_aclEditor);
                    _aclEditor.Dispose();
                }
                _aclEditor = new AccessControlListEditor(_context) { Name = "_aclEditor" };
				_aclEditor.AvailableOperations = OperationDescriptor.OperationsForEntity(app);
                // Falls back to a new list for the app when no effective list is returned.
                _aclEditor.AccessControlList = PermissionsManager.EffectiveAccessControlList(app, dataHelper) ?? new AccessControlList(app);
                _aclEditor.InheritedAccessControlList = PermissionsManager.EffectiveInheritedAccessControlList(app, dataHelper);
                _aclEditor.Dock = DockStyle.Fill;
                _securityTabPage.Controls.Add(_aclEditor);
                const int OffsetX = 24, OffsetY = 12;
                // For example, a preferred height of 450 and a 23-pixel button give
                // 24+450+12+12+23+12 = 533, which is above the default 490, so the dialog grows.
                // The dialog is only ever enlarged, never shrunk.
                int neededHeight = OffsetX + _aclEditor.PreferredHeight + OffsetY + OffsetY + _okButton.Height + OffsetY;
                if (neededHeight > ClientSize.Height)
                    ClientSize = new Size(ClientSize.Width, neededHeight);
            }
            else
            {
                _aclEditor = null;
            }
            SetSecurityTabPageVisible(_aclEditor != null);
        }

        /// <summary>
        /// Without an editor (an unsecured or non-administrator session), the app's ACL is left
        /// alone.
        /// </summary>
        public void WriteAccessControlList(SignApp app)
        {
            if (_aclEditor != null)
                DataHelper.SetAclForEntity(app, _aclEditor.AccessControlList);
        }

        /// <summary>
        /// After this, Write sets the app's SuggestedRecurrence to null.
        /// </summary>
        void RecurrenceDeleteButton_Click(object sender, EventArgs e)
        {
            _suggestedRecurrence = null;
            UpdateRecurrenceControl();
        }

        void AppUrlControl_StateChanged(object sender, EventArgs e)
        {
            CheckValidity();
        }

	    void _descriptionTextBox_KeyDown(object sender, KeyEventArgs e)
	    {
	        UiUtil.TextBoxSelectAllText(sender as TextBox, e);
	    }

		/// <summary>
		/// Disposes only the designer container, then the base form.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		IContainer components;
		TabControl _tabControl;
		TabPage _generalTabPage;
		Button _recurrenceButton;
		TextBox _recurrenceTextBox;
		TextBox _nameTextBox;
		Label _nameLabel;
		Label _descriptionLabel;
		TextBox _descriptionTextBox;
		Label _resolutionsLabel;
		TextBox _resolutionsTextBox;
		Label _recurrenceLabel;
		TabPage _securityTabPage;
		Button _cancelButton;
		Button _okButton;
		Button _recurrenceDeleteButton;
		VariablesPropertiesControl _variablesPropertiesControl;
		ConditionPropertiesControl _conditionPropertiesControl;
		UrlBasedPropertiesControl _appUrlControl;
		Label _aspectRatiosLabel;
		TextBox _aspectRatiosTextBox;
		Label _versionLabel;
		TextBox _versionTextBox;
		Label _tagsLabel;
		TextBox _tagsTextBox;
		Label _verticalIndustriesLabel;
		TextBox _verticalIndustriesTextBox;
		Label _platformsLabel;
		TextBox _platformsTextBox;
		Label _hardwareLabel;
		TextBox _hardwareTextBox;
		TabPage _advancedTabPage;
		CheckBox _isReaderIdRegularExpressionCheckBox;
		TextBox _readerIdTextBox;
		Label _readerIdLabel;
		UpdatablePropertiesControl _updatablePropertiesControl;
		CheckBox _isLoggedCheckBox;

		/// <summary>
		/// The Security page is added here unconditionally, and ReadAccessControlList later removes
		/// it when no editor is built. The manifest boxes and the URL control are read-only.
		/// </summary>
		void InitializeComponent()
		{
			this._tabControl = new TabControl();
			this._generalTabPage = new TabPage();
			this._updatablePropertiesControl = new UpdatablePropertiesControl();
			this._verticalIndustriesLabel = new Label();
			this._verticalIndustriesTextBox = new TextBox();
			this._platformsLabel = new Label();
			this._platformsTextBox = new TextBox();
			this._hardwareLabel = new Label();
			this._hardwareTextBox = new TextBox();
			this._tagsLabel = new Label();
			this._tagsTextBox = new TextBox();
			this._versionLabel = new Label();
			this._versionTextBox = new TextBox();
			this._aspectRatiosLabel = new Label();
			this._aspectRatiosTextBox = new TextBox();
			this._appUrlControl = new UrlBasedPropertiesControl();
			this._variablesPropertiesControl = new VariablesPropertiesControl();
			this._conditionPropertiesControl = new ConditionPropertiesControl();
			this._recurrenceDeleteButton = new Button();
			this._recurrenceButton = new Button();
			this._recurrenceTextBox = new TextBox();
			this._nameTextBox = new TextBox();
			this._nameLabel = new Label();
			this._descriptionLabel = new Label();
			this._descriptionTextBox = new TextBox();
			this._resolutionsLabel = new Label();
			this._resolutionsTextBox = new TextBox();
			this._recurrenceLabel = new Label();
			this._securityTabPage = new TabPage();
			this._advancedTabPage = new TabPage();
			this._isReaderIdRegularExpressionCheckBox = new CheckBox();
			this._readerIdTextBox = new TextBox();
			this._readerIdLabel = new Label();
			this._cancelButton = new Button();
			this._okButton = new Button();
			this._isLoggedCheckBox = new CheckBox();
			this._tabControl.SuspendLayout();
			this._generalTabPage.SuspendLayout();
			this._advancedTabPage.SuspendLayout();
			this.SuspendLayout();
			// 
			// _tabControl
			// 
			this._tabControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this._tabControl.Controls.Add(this._generalTabPage);
			this._tabControl.Controls.Add(this._securityTabPage);
			this._tabControl.Controls.Add(this._advancedTabPage);
			this._tabControl.Location = new Point(9, 16);
			this._tabControl.Name = "_tabControl";
			this._tabControl.SelectedIndex = 0;
			this._tabControl.Size = new Size(398, 435);
			this._tabControl.TabIndex = 0;
			// 
			// _generalTabPage
			// 
			this._generalTabPage.Controls.Add(this._updatablePropertiesControl);
			this._generalTabPage.Controls.Add(this._verticalIndustriesLabel);
			this._generalTabPage.Controls.Add(this._verticalIndustriesTextBox);
			this._generalTabPage.Controls.Add(this._platformsLabel);
			this._generalTabPage.Controls.Add(this._platformsTextBox);
			this._generalTabPage.Controls.Add(this._hardwareLabel);
			this._generalTabPage.Controls.Add(this._hardwareTextBox);
			this._generalTabPage.Controls.Add(this._tagsLabel);
			this._generalTabPage.Controls.Add(this._tagsTextBox);
			this._generalTabPage.Controls.Add(this._versionLabel);
			this._generalTabPage.Controls.Add(this._versionTextBox);
			this._generalTabPage.Controls.Add(this._aspectRatiosLabel);
			this._generalTabPage.Controls.Add(this._aspectRatiosTextBox);
			this._generalTabPage.Controls.Add(this._appUrlControl);
			this._generalTabPage.Controls.Add(this._variablesPropertiesControl);
			this._generalTabPage.Controls.Add(this._conditionPropertiesControl);
			this._generalTabPage.Controls.Add(this._recurrenceDeleteButton);
			this._generalTabPage.Controls.Add(this._recurrenceButton);
			this._generalTabPage.Controls.Add(this._recurrenceTextBox);
			this._generalTabPage.Controls.Add(this._nameTextBox);
			this._generalTabPage.Controls.Add(this._nameLabel);
			this._generalTabPage.Controls.Add(this._descriptionLabel);
			this._generalTabPage.Controls.Add(this._descriptionTextBox);
			this._generalTabPage.Controls.Add(this._resolutionsLabel);
			this._generalTabPage.Controls.Add(this._resolutionsTextBox);
			this._generalTabPage.Controls.Add(this._recurrenceLabel);
			this._generalTabPage.Location = new Point(4, 22);
			this._generalTabPage.Margin = new Padding(2);
			this._generalTabPage.Name = "_generalTabPage";
			this._generalTabPage.Padding = new Padding(2);
			this._generalTabPage.Size = new Size(390, 409);
			this._generalTabPage.TabIndex = 0;
			this._generalTabPage.Text = "General";
			this._generalTabPage.UseVisualStyleBackColor = true;
			// 
			// _updatablePropertiesControl
			// 
			this._updatablePropertiesControl.AutoSize = true;
			this._updatablePropertiesControl.IsDefaultContent = false;
			this._updatablePropertiesControl.IsReadOnly = false;
			this._updatablePropertiesControl.Location = new Point(7, 377);
			this._updatablePropertiesControl.Name = "_updatablePropertiesControl";
			this._updatablePropertiesControl.Size = new Size(320, 26);
			this._updatablePropertiesControl.TabIndex = 25;
			this._updatablePropertiesControl.UpdateInterval = TimeSpan.Parse("00:00:00");
			// 
			// _verticalIndustriesLabel
			// 
			this._verticalIndustriesLabel.AutoSize = true;
			this._verticalIndustriesLabel.Location = new Point(9, 241);
			this._verticalIndustriesLabel.Name = "_verticalIndustriesLabel";
			this._verticalIndustriesLabel.Size = new Size(92, 13);
			this._verticalIndustriesLabel.TabIndex = 16;
			this._verticalIndustriesLabel.Text = "V&ertical industries:";
			// 
			// _verticalIndustriesTextBox
			// 
			this._verticalIndustriesTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this._verticalIndustriesTextBox.Location = new Point(145, 238);
			this._verticalIndustriesTextBox.Name = "_verticalIndustriesTextBox";
			this._verticalIndustriesTextBox.ReadOnly = true;
			this._verticalIndustriesTextBox.Size = new Size(234, 20);
			this._verticalIndustriesTextBox.TabIndex = 17;
			// 
			// _platformsLabel
			// 
			this._platformsLabel.AutoSize = true;
			this._platformsLabel.Location = new Point(9, 215);
			this._platformsLabel.Name = "_platformsLabel";
			this._platformsLabel.Size = new Size(53, 13);
			this._platformsLabel.TabIndex = 14;
			this._platformsLabel.Text = "&Platforms:";
			// 
			// _platformsTextBox
			// 
			this._platformsTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this._platformsTextBox.Location = new Point(145, 212);
			this._platformsTextBox.Name = "_platformsTextBox";
			this._platformsTextBox.ReadOnly = true;
			this._platformsTextBox.Size = new Size(234, 20);
			this._platformsTextBox.TabIndex = 15;
			// 
			// _hardwareLabel
			// 
			this._hardwareLabel.AutoSize = true;
			this._hardwareLabel.Location = new Point(9, 189);
			this._hardwareLabel.Name = "_hardwareLabel";
			this._hardwareLabel.Size = new Size(56, 13);
			this._hardwareLabel.TabIndex = 12;
			this._hardwareLabel.Text = "&Hardware:";
			// 
			// _hardwareTextBox
			// 
			this._hardwareTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this._hardwareTextBox.Location = new Point(145, 186);
			this._hardwareTextBox.Name = "_hardwareTextBox";
			this._hardwareTextBox.ReadOnly = true;
			this._hardwareTextBox.Size = new Size(234, 20);
			this._hardwareTextBox.TabIndex = 13;
			// 
			// _tagsLabel
			// 
			this._tagsLabel.AutoSize = true;
			this._tagsLabel.Location = new Point(9, 111);
			this._tagsLabel.Name = "_tagsLabel";
			this._tagsLabel.Size = new Size(34, 13);
			this._tagsLabel.TabIndex = 6;
			this._tagsLabel.Text = "&Tags:";
			// 
			// _tagsTextBox
			// 
			this._tagsTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this._tagsTextBox.Location = new Point(145, 108);
			this._tagsTextBox.Name = "_tagsTextBox";
			this._tagsTextBox.ReadOnly = true;
			this._tagsTextBox.Size = new Size(234, 20);
			this._tagsTextBox.TabIndex = 7;
			// 
			// _versionLabel
			// 
			this._versionLabel.AutoSize = true;
			this._versionLabel.Location = new Point(9, 35);
			this._versionLabel.Name = "_versionLabel";
			this._versionLabel.Size = new Size(45, 13);
			this._versionLabel.TabIndex = 2;
			this._versionLabel.Text = "Ver&sion:";
			// 
			// _versionTextBox
			// 
			this._versionTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this._versionTextBox.Location = new Point(145, 32);
			this._versionTextBox.Name = "_versionTextBox";
			this._versionTextBox.ReadOnly = true;
			this._versionTextBox.Size = new Size(234, 20);
			this._versionTextBox.TabIndex = 3;
			// 
			// _aspectRatiosLabel
			// 
			this._aspectRatiosLabel.AutoSize = true;
			this._aspectRatiosLabel.Location = new Point(9, 163);
			this._aspectRatiosLabel.Name = "_aspectRatiosLabel";
			this._aspectRatiosLabel.Size = new Size(71, 13);
			this._aspectRatiosLabel.TabIndex = 10;
			this._aspectRatiosLabel.Text = "&Aspect ratios:";
			// 
			// _aspectRatiosTextBox
			// 
			this._aspectRatiosTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this._aspectRatiosTextBox.Location = new Point(145, 160);
			this._aspectRatiosTextBox.Name = "_aspectRatiosTextBox";
			this._aspectRatiosTextBox.ReadOnly = true;
			this._aspectRatiosTextBox.Size = new Size(234, 20);
			this._aspectRatiosTextBox.TabIndex = 11;
			// 
			// _appUrlControl
			// 
			this._appUrlControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this._appUrlControl.AutoSize = true;
			this._appUrlControl.CanBeEmpty = true;
			this._appUrlControl.CanBrowse = false;
			this._appUrlControl.CanEditPath = false;
			this._appUrlControl.DynamicUrlDialogCaption = null;
			this._appUrlControl.FileDialogFilter = "";
			this._appUrlControl.IsDefaultContent = false;
			this._appUrlControl.IsReadOnly = true;
			this._appUrlControl.Location = new Point(6, 264);
			this._appUrlControl.Name = "_appUrlControl";
			this._appUrlControl.Size = new Size(379, 25);
			this._appUrlControl.TabIndex = 18;
			this._appUrlControl.TitleText = "&URL:";
			this._appUrlControl.StateChanged += new EventHandler(this.AppUrlControl_StateChanged);
			// 
			// _variablesPropertiesControl
			// 
			this._variablesPropertiesControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this._variablesPropertiesControl.IsDefaultContent = false;
			this._variablesPropertiesControl.IsReadOnly = false;
			this._variablesPropertiesControl.Location = new Point(6, 319);
			this._variablesPropertiesControl.Name = "_variablesPropertiesControl";
			this._variablesPropertiesControl.Size = new Size(378, 23);
			this._variablesPropertiesControl.TabIndex = 23;
			// 
			// _conditionPropertiesControl
			// 
			this._conditionPropertiesControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this._conditionPropertiesControl.IsDefaultContent = false;
			this._conditionPropertiesControl.IsReadOnly = false;
			this._conditionPropertiesControl.Location = new Point(7, 348);
			this._conditionPropertiesControl.Name = "_conditionPropertiesControl";
			this._conditionPropertiesControl.Size = new Size(378, 23);
			this._conditionPropertiesControl.TabIndex = 24;
			// 
			// _recurrenceDeleteButton
			// 
			this._recurrenceDeleteButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this._recurrenceDeleteButton.ForeColor = SystemColors.ControlText;
			this._recurrenceDeleteButton.Image = Resources.DeleteHS;
			this._recurrenceDeleteButton.Location = new Point(353, 293);
			this._recurrenceDeleteButton.Name = "_recurrenceDeleteButton";
			this._recurrenceDeleteButton.Size = new Size(26, 20);
			this._recurrenceDeleteButton.TabIndex = 22;
			this._recurrenceDeleteButton.UseVisualStyleBackColor = true;
			this._recurrenceDeleteButton.Click += new EventHandler(this.RecurrenceDeleteButton_Click);
			// 
			// _recurrenceButton
			// 
			this._recurrenceButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this._recurrenceButton.Location = new Point(326, 293);
			this._recurrenceButton.Name = "_recurrenceButton";
			this._recurrenceButton.Size = new Size(26, 20);
			this._recurrenceButton.TabIndex = 21;
			this._recurrenceButton.Text = "...";
			this._recurrenceButton.UseVisualStyleBackColor = true;
			this._recurrenceButton.Click += new EventHandler(this.RecurrenceButton_Click);
			// 
			// _recurrenceTextBox
			// 
			this._recurrenceTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this._recurrenceTextBox.Location = new Point(145, 293);
			this._recurrenceTextBox.Name = "_recurrenceTextBox";
			this._recurrenceTextBox.ReadOnly = true;
			this._recurrenceTextBox.Size = new Size(182, 20);
			this._recurrenceTextBox.TabIndex = 20;
			// 
			// _nameTextBox
			// 
			this._nameTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this._nameTextBox.Location = new Point(145, 6);
			this._nameTextBox.MaxLength = 128;
			this._nameTextBox.Name = "_nameTextBox";
			this._nameTextBox.ReadOnly = true;
			this._nameTextBox.Size = new Size(234, 20);
			this._nameTextBox.TabIndex = 1;
			// 
			// _nameLabel
			// 
			this._nameLabel.AutoSize = true;
			this._nameLabel.Location = new Point(9, 9);
			this._nameLabel.Name = "_nameLabel";
			this._nameLabel.Size = new Size(38, 13);
			this._nameLabel.TabIndex = 0;
			this._nameLabel.Text = "&Name:";
			// 
			// _descriptionLabel
			// 
			this._descriptionLabel.AutoSize = true;
			this._descriptionLabel.Location = new Point(9, 61);
			this._descriptionLabel.Name = "_descriptionLabel";
			this._descriptionLabel.Size = new Size(63, 13);
			this._descriptionLabel.TabIndex = 4;
			this._descriptionLabel.Text = "&Description:";
			// 
			// _descriptionTextBox
			// 
			this._descriptionTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this._descriptionTextBox.Location = new Point(145, 58);
			this._descriptionTextBox.Multiline = true;
			this._descriptionTextBox.Name = "_descriptionTextBox";
			this._descriptionTextBox.ReadOnly = true;
			this._descriptionTextBox.ScrollBars = ScrollBars.Both;
			this._descriptionTextBox.Size = new Size(234, 44);
			this._descriptionTextBox.TabIndex = 5;
			this._descriptionTextBox.KeyDown += new KeyEventHandler(this._descriptionTextBox_KeyDown);
			// 
			// _resolutionsLabel
			// 
			this._resolutionsLabel.AutoSize = true;
			this._resolutionsLabel.Location = new Point(9, 137);
			this._resolutionsLabel.Name = "_resolutionsLabel";
			this._resolutionsLabel.Size = new Size(65, 13);
			this._resolutionsLabel.TabIndex = 8;
			this._resolutionsLabel.Text = "&Resolutions:";
			// 
			// _resolutionsTextBox
			// 
			this._resolutionsTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this._resolutionsTextBox.Location = new Point(145, 134);
			this._resolutionsTextBox.Name = "_resolutionsTextBox";
			this._resolutionsTextBox.ReadOnly = true;
			this._resolutionsTextBox.Size = new Size(234, 20);
			this._resolutionsTextBox.TabIndex = 9;
			// 
			// _recurrenceLabel
			// 
			this._recurrenceLabel.AutoSize = true;
			this._recurrenceLabel.Location = new Point(9, 296);
			this._recurrenceLabel.Name = "_recurrenceLabel";
			this._recurrenceLabel.Size = new Size(115, 13);
			this._recurrenceLabel.TabIndex = 19;
			this._recurrenceLabel.Text = "Su&ggested recurrence:";
			// 
			// _securityTabPage
			// 
			this._securityTabPage.Location = new Point(4, 22);
			this._securityTabPage.Margin = new Padding(2);
			this._securityTabPage.Name = "_securityTabPage";
			this._securityTabPage.Padding = new Padding(2);
			this._securityTabPage.Size = new Size(390, 409);
			this._securityTabPage.TabIndex = 1;
			this._securityTabPage.Text = "Security";
			this._securityTabPage.UseVisualStyleBackColor = true;
			// 
			// _advancedTabPage
			// 
			this._advancedTabPage.Controls.Add(this._isLoggedCheckBox);
			this._advancedTabPage.Controls.Add(this._isReaderIdRegularExpressionCheckBox);
			this._advancedTabPage.Controls.Add(this._readerIdTextBox);
			this._advancedTabPage.Controls.Add(this._readerIdLabel);
			this._advancedTabPage.Location = new Point(4, 22);
			this._advancedTabPage.Name = "_advancedTabPage";
			this._advancedTabPage.Padding = new Padding(3);
			this._advancedTabPage.Size = new Size(390, 409);
			this._advancedTabPage.TabIndex = 2;
			this._advancedTabPage.Text = "Advanced";
			this._advancedTabPage.UseVisualStyleBackColor = true;
			// 
			// _isReaderIdRegularExpressionCheckBox
			// 
			this._isReaderIdRegularExpressionCheckBox.AutoSize = true;
			this._isReaderIdRegularExpressionCheckBox.Location = new Point(150, 31);
			this._isReaderIdRegularExpressionCheckBox.Margin = new Padding(2);
			this._isReaderIdRegularExpressionCheckBox.Name = "_isReaderIdRegularExpressionCheckBox";
			this._isReaderIdRegularExpressionCheckBox.Size = new Size(116, 17);
			this._isReaderIdRegularExpressionCheckBox.TabIndex = 5;
			this._isReaderIdRegularExpressionCheckBox.Text = "Re&gular expression";
			this._isReaderIdRegularExpressionCheckBox.UseVisualStyleBackColor = true;
			// 
			// _readerIdTextBox
			// 
			this._readerIdTextBox.Location = new Point(150, 6);
			this._readerIdTextBox.Name = "_readerIdTextBox";
			this._readerIdTextBox.Size = new Size(234, 20);
			this._readerIdTextBox.TabIndex = 4;
			// 
			// _readerIdLabel
			// 
			this._readerIdLabel.AutoSize = true;
			this._readerIdLabel.Location = new Point(6, 9);
			this._readerIdLabel.Name = "_readerIdLabel";
			this._readerIdLabel.Size = new Size(59, 13);
			this._readerIdLabel.TabIndex = 3;
			this._readerIdLabel.Text = "&Reader ID:";
			// 
			// _cancelButton
			// 
			this._cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this._cancelButton.DialogResult = DialogResult.Cancel;
			this._cancelButton.Location = new Point(339, 456);
			this._cancelButton.Margin = new Padding(2);
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.Size = new Size(68, 23);
			this._cancelButton.TabIndex = 2;
			this._cancelButton.Text = "Cancel";
			this._cancelButton.UseVisualStyleBackColor = true;
			// 
			// _okButton
			// 
			this._okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this._okButton.DialogResult = DialogResult.OK;
			this._okButton.Location = new Point(267, 456);
			this._okButton.Margin = new Padding(2);
			this._okButton.Name = "_okButton";
			this._okButton.Size = new Size(68, 23);
			this._okButton.TabIndex = 1;
			this._okButton.Text = "OK";
			this._okButton.UseVisualStyleBackColor = true;
			// 
			// _isLoggedCheckBox
			// 
			this._isLoggedCheckBox.AutoSize = true;
			this._isLoggedCheckBox.Location = new Point(150, 52);
			this._isLoggedCheckBox.Margin = new Padding(2);
			this._isLoggedCheckBox.Name = "_isLoggedCheckBox";
			this._isLoggedCheckBox.Size = new Size(140, 17);
			this._isLoggedCheckBox.TabIndex = 9;
			this._isLoggedCheckBox.Text = "&Log when this app plays";
			this._isLoggedCheckBox.UseVisualStyleBackColor = true;
			// 
			// SignAppPropertiesDialog
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(417, 490);
			this.Controls.Add(this._tabControl);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._okButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Icon = Resources.ContentManagerClient;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SignAppPropertiesDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "App Properties";
			this._tabControl.ResumeLayout(false);
			this._generalTabPage.ResumeLayout(false);
			this._generalTabPage.PerformLayout();
			this._advancedTabPage.ResumeLayout(false);
			this._advancedTabPage.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
