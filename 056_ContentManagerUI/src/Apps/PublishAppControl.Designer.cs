#pragma warning disable 168, 108, 114 //disable compile warnings since this is generated code.


namespace ContentManager.UI.Apps {
    
    
    public partial class PublishAppControl : System.Windows.Forms.UserControl {
        
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        
        #region Windows Form Designer generated code
        
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this._nameLabel = new System.Windows.Forms.Label();
            this._nameTextBox = new System.Windows.Forms.TextBox();
            this._versionTextBox = new System.Windows.Forms.TextBox();
            this._versionLabel = new System.Windows.Forms.Label();
            this._descriptionTextBox = new System.Windows.Forms.TextBox();
            this._descriptionLabel = new System.Windows.Forms.Label();
            this._tagsTextBox = new System.Windows.Forms.TextBox();
            this._tagsLabel = new System.Windows.Forms.Label();
            this._parametersGroupBox = new System.Windows.Forms.GroupBox();
            this._moveParameterDownButton = new System.Windows.Forms.Button();
            this._moveParameterUpButton = new System.Windows.Forms.Button();
            this._removeParameterButton = new System.Windows.Forms.Button();
            this._addParameterButton = new System.Windows.Forms.Button();
            this._propertiesGroupBox = new System.Windows.Forms.GroupBox();
            this._additionalFilesRemoveButton = new System.Windows.Forms.Button();
            this._additionalFilesComboBox = new System.Windows.Forms.ComboBox();
            this._additionalFilesAddButton = new System.Windows.Forms.Button();
            this._additionalFilesLabel = new System.Windows.Forms.Label();
            this._verticalIndustriesTextBox = new System.Windows.Forms.TextBox();
            this._verticalIndustriesLabel = new System.Windows.Forms.Label();
            this._platformsTextBox = new System.Windows.Forms.TextBox();
            this._platformsLabel = new System.Windows.Forms.Label();
            this._hardwareTextBox = new System.Windows.Forms.TextBox();
            this._hardwareLabel = new System.Windows.Forms.Label();
            this._aspectRatiosTextBox = new System.Windows.Forms.TextBox();
            this._aspectRatiosLabel = new System.Windows.Forms.Label();
            this._resolutionsTextBox = new System.Windows.Forms.TextBox();
            this._resolutionsLabel = new System.Windows.Forms.Label();
            this._iconsRemoveButton = new System.Windows.Forms.Button();
            this._iconsComboBox = new System.Windows.Forms.ComboBox();
            this._iconsAddButton = new System.Windows.Forms.Button();
            this._iconsLabel = new System.Windows.Forms.Label();
            this._documentationBrowseButton = new System.Windows.Forms.Button();
            this._documentationTextBox = new System.Windows.Forms.TextBox();
            this._documentationLabel = new System.Windows.Forms.Label();
            this._conditionTextBox = new System.Windows.Forms.TextBox();
            this._conditionTextLabel = new System.Windows.Forms.Label();
            this._conditionErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this._parameterControl = new ContentManager.UI.Apps.AppParameterControl();
            this._parametersGroupBox.SuspendLayout();
            this._propertiesGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._conditionErrorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // _nameLabel
            // 
            this._nameLabel.AutoSize = true;
            this._nameLabel.Location = new System.Drawing.Point(6, 19);
            this._nameLabel.Name = "_nameLabel";
            this._nameLabel.Size = new System.Drawing.Size(43, 13);
            this._nameLabel.TabIndex = 0;
            this._nameLabel.Text = "&Name:";
            // 
            // _nameTextBox
            // 
            this._nameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._nameTextBox.Location = new System.Drawing.Point(105, 16);
            this._nameTextBox.Name = "_nameTextBox";
            this._nameTextBox.Size = new System.Drawing.Size(450, 20);
            this._nameTextBox.TabIndex = 1;
            // 
            // _versionTextBox
            // 
            this._versionTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._versionTextBox.Location = new System.Drawing.Point(105, 42);
            this._versionTextBox.Name = "_versionTextBox";
            this._versionTextBox.Size = new System.Drawing.Size(450, 20);
            this._versionTextBox.TabIndex = 3;
            // 
            // _versionLabel
            // 
            this._versionLabel.AutoSize = true;
            this._versionLabel.Location = new System.Drawing.Point(6, 45);
            this._versionLabel.Name = "_versionLabel";
            this._versionLabel.Size = new System.Drawing.Size(53, 13);
            this._versionLabel.TabIndex = 2;
            this._versionLabel.Text = "&Version:";
            // 
            // _descriptionTextBox
            // 
            this._descriptionTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._descriptionTextBox.Location = new System.Drawing.Point(105, 68);
            this._descriptionTextBox.Multiline = true;
            this._descriptionTextBox.Name = "_descriptionTextBox";
            this._descriptionTextBox.Size = new System.Drawing.Size(450, 44);
            this._descriptionTextBox.TabIndex = 5;
            this._descriptionTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DescriptionTextBox_KeyDown);
            // 
            // _descriptionLabel
            // 
            this._descriptionLabel.AutoSize = true;
            this._descriptionLabel.Location = new System.Drawing.Point(6, 71);
            this._descriptionLabel.Name = "_descriptionLabel";
            this._descriptionLabel.Size = new System.Drawing.Size(63, 13);
            this._descriptionLabel.TabIndex = 4;
            this._descriptionLabel.Text = "&Description:";
            // 
            // _tagsTextBox
            // 
            this._tagsTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._tagsTextBox.Location = new System.Drawing.Point(105, 118);
            this._tagsTextBox.Name = "_tagsTextBox";
            this._tagsTextBox.Size = new System.Drawing.Size(450, 20);
            this._tagsTextBox.TabIndex = 7;
            // 
            // _tagsLabel
            // 
            this._tagsLabel.AutoSize = true;
            this._tagsLabel.Location = new System.Drawing.Point(6, 121);
            this._tagsLabel.Name = "_tagsLabel";
            this._tagsLabel.Size = new System.Drawing.Size(34, 13);
            this._tagsLabel.TabIndex = 6;
            this._tagsLabel.Text = "&Tags:";
            // 
            // _parametersGroupBox
            // 
            this._parametersGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._parametersGroupBox.Controls.Add(this._moveParameterDownButton);
            this._parametersGroupBox.Controls.Add(this._moveParameterUpButton);
            this._parametersGroupBox.Controls.Add(this._removeParameterButton);
            this._parametersGroupBox.Controls.Add(this._addParameterButton);
            this._parametersGroupBox.Controls.Add(this._parameterControl);
            this._parametersGroupBox.Location = new System.Drawing.Point(3, 392);
            this._parametersGroupBox.Name = "_parametersGroupBox";
            this._parametersGroupBox.Size = new System.Drawing.Size(561, 131);
            this._parametersGroupBox.TabIndex = 1;
            this._parametersGroupBox.TabStop = false;
            this._parametersGroupBox.Text = "Parameters";
            // 
            // _moveParameterDownButton
            // 
            this._moveParameterDownButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._moveParameterDownButton.Image = global::ContentManager.UI.Properties.Resources.MoveDown;
            this._moveParameterDownButton.Location = new System.Drawing.Point(531, 101);
            this._moveParameterDownButton.Margin = new System.Windows.Forms.Padding(0);
            this._moveParameterDownButton.Name = "_moveParameterDownButton";
            this._moveParameterDownButton.Size = new System.Drawing.Size(24, 24);
            this._moveParameterDownButton.TabIndex = 28;
            this._moveParameterDownButton.UseVisualStyleBackColor = true;
            this._moveParameterDownButton.Click += new System.EventHandler(this.MoveParameterDownButton_Click);
            // 
            // _moveParameterUpButton
            // 
            this._moveParameterUpButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._moveParameterUpButton.Image = global::ContentManager.UI.Properties.Resources.MoveUp;
            this._moveParameterUpButton.Location = new System.Drawing.Point(531, 77);
            this._moveParameterUpButton.Margin = new System.Windows.Forms.Padding(0);
            this._moveParameterUpButton.Name = "_moveParameterUpButton";
            this._moveParameterUpButton.Size = new System.Drawing.Size(24, 24);
            this._moveParameterUpButton.TabIndex = 27;
            this._moveParameterUpButton.UseVisualStyleBackColor = true;
            this._moveParameterUpButton.Click += new System.EventHandler(this.MoveParameterUpButton_Click);
            // 
            // _removeParameterButton
            // 
            this._removeParameterButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._removeParameterButton.Image = global::ContentManager.UI.Properties.Resources.removeIcon;
            this._removeParameterButton.Location = new System.Drawing.Point(531, 43);
            this._removeParameterButton.Margin = new System.Windows.Forms.Padding(0);
            this._removeParameterButton.Name = "_removeParameterButton";
            this._removeParameterButton.Size = new System.Drawing.Size(24, 24);
            this._removeParameterButton.TabIndex = 26;
            this._removeParameterButton.UseVisualStyleBackColor = true;
            this._removeParameterButton.Click += new System.EventHandler(this.RemoveParameterButton_Click);
            // 
            // _addParameterButton
            // 
            this._addParameterButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._addParameterButton.Image = global::ContentManager.UI.Properties.Resources.addIcon;
            this._addParameterButton.Location = new System.Drawing.Point(531, 19);
            this._addParameterButton.Margin = new System.Windows.Forms.Padding(0);
            this._addParameterButton.Name = "_addParameterButton";
            this._addParameterButton.Size = new System.Drawing.Size(24, 24);
            this._addParameterButton.TabIndex = 25;
            this._addParameterButton.UseVisualStyleBackColor = true;
            this._addParameterButton.Click += new System.EventHandler(this.AddParameterButton_Click);
            // 
            // _propertiesGroupBox
            // 
            this._propertiesGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._propertiesGroupBox.Controls.Add(this._conditionTextBox);
            this._propertiesGroupBox.Controls.Add(this._conditionTextLabel);
            this._propertiesGroupBox.Controls.Add(this._additionalFilesRemoveButton);
            this._propertiesGroupBox.Controls.Add(this._additionalFilesComboBox);
            this._propertiesGroupBox.Controls.Add(this._additionalFilesAddButton);
            this._propertiesGroupBox.Controls.Add(this._additionalFilesLabel);
            this._propertiesGroupBox.Controls.Add(this._verticalIndustriesTextBox);
            this._propertiesGroupBox.Controls.Add(this._verticalIndustriesLabel);
            this._propertiesGroupBox.Controls.Add(this._platformsTextBox);
            this._propertiesGroupBox.Controls.Add(this._platformsLabel);
            this._propertiesGroupBox.Controls.Add(this._hardwareTextBox);
            this._propertiesGroupBox.Controls.Add(this._hardwareLabel);
            this._propertiesGroupBox.Controls.Add(this._aspectRatiosTextBox);
            this._propertiesGroupBox.Controls.Add(this._aspectRatiosLabel);
            this._propertiesGroupBox.Controls.Add(this._resolutionsTextBox);
            this._propertiesGroupBox.Controls.Add(this._resolutionsLabel);
            this._propertiesGroupBox.Controls.Add(this._iconsRemoveButton);
            this._propertiesGroupBox.Controls.Add(this._iconsComboBox);
            this._propertiesGroupBox.Controls.Add(this._iconsAddButton);
            this._propertiesGroupBox.Controls.Add(this._iconsLabel);
            this._propertiesGroupBox.Controls.Add(this._documentationBrowseButton);
            this._propertiesGroupBox.Controls.Add(this._documentationTextBox);
            this._propertiesGroupBox.Controls.Add(this._documentationLabel);
            this._propertiesGroupBox.Controls.Add(this._descriptionTextBox);
            this._propertiesGroupBox.Controls.Add(this._nameLabel);
            this._propertiesGroupBox.Controls.Add(this._tagsTextBox);
            this._propertiesGroupBox.Controls.Add(this._nameTextBox);
            this._propertiesGroupBox.Controls.Add(this._tagsLabel);
            this._propertiesGroupBox.Controls.Add(this._versionLabel);
            this._propertiesGroupBox.Controls.Add(this._versionTextBox);
            this._propertiesGroupBox.Controls.Add(this._descriptionLabel);
            this._propertiesGroupBox.Location = new System.Drawing.Point(3, 3);
            this._propertiesGroupBox.Name = "_propertiesGroupBox";
            this._propertiesGroupBox.Size = new System.Drawing.Size(561, 383);
            this._propertiesGroupBox.TabIndex = 0;
            this._propertiesGroupBox.TabStop = false;
            this._propertiesGroupBox.Text = "Properties";
            // 
            // _conditionTextBox
            // 
            this._conditionTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._conditionTextBox.Location = new System.Drawing.Point(105, 353);
            this._conditionTextBox.Name = "_conditionTextBox";
            this._conditionTextBox.Size = new System.Drawing.Size(450, 20);
            this._conditionTextBox.TabIndex = 30;
            // 
            // _conditionTextLabel
            // 
            this._conditionTextLabel.AutoSize = true;
            this._conditionTextLabel.Location = new System.Drawing.Point(6, 356);
            this._conditionTextLabel.Name = "_conditionTextLabel";
            this._conditionTextLabel.Size = new System.Drawing.Size(74, 13);
            this._conditionTextLabel.TabIndex = 29;
            this._conditionTextLabel.Text = "&Condition text:";
            // 
            // _additionalFilesRemoveButton
            // 
            this._additionalFilesRemoveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._additionalFilesRemoveButton.Image = global::ContentManager.UI.Properties.Resources.removeIcon;
            this._additionalFilesRemoveButton.Location = new System.Drawing.Point(531, 326);
            this._additionalFilesRemoveButton.Margin = new System.Windows.Forms.Padding(0);
            this._additionalFilesRemoveButton.Name = "_additionalFilesRemoveButton";
            this._additionalFilesRemoveButton.Size = new System.Drawing.Size(24, 24);
            this._additionalFilesRemoveButton.TabIndex = 28;
            this._additionalFilesRemoveButton.UseVisualStyleBackColor = true;
            this._additionalFilesRemoveButton.Click += new System.EventHandler(this.AdditionalFilesRemoveButton_Click);
            // 
            // _additionalFilesComboBox
            // 
            this._additionalFilesComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._additionalFilesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._additionalFilesComboBox.FormattingEnabled = true;
            this._additionalFilesComboBox.Location = new System.Drawing.Point(105, 327);
            this._additionalFilesComboBox.Name = "_additionalFilesComboBox";
            this._additionalFilesComboBox.Size = new System.Drawing.Size(398, 21);
            this._additionalFilesComboBox.TabIndex = 26;
            this._additionalFilesComboBox.SelectedIndexChanged += new System.EventHandler(this.AdditionalFilesComboBox_SelectedIndexChanged);
            // 
            // _additionalFilesAddButton
            // 
            this._additionalFilesAddButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._additionalFilesAddButton.Image = global::ContentManager.UI.Properties.Resources.addIcon;
            this._additionalFilesAddButton.Location = new System.Drawing.Point(506, 326);
            this._additionalFilesAddButton.Margin = new System.Windows.Forms.Padding(0);
            this._additionalFilesAddButton.Name = "_additionalFilesAddButton";
            this._additionalFilesAddButton.Size = new System.Drawing.Size(24, 24);
            this._additionalFilesAddButton.TabIndex = 27;
            this._additionalFilesAddButton.UseVisualStyleBackColor = true;
            this._additionalFilesAddButton.Click += new System.EventHandler(this.AdditionalFilesAddButton_Click);
            // 
            // _additionalFilesLabel
            // 
            this._additionalFilesLabel.AutoSize = true;
            this._additionalFilesLabel.Location = new System.Drawing.Point(6, 330);
            this._additionalFilesLabel.Name = "_additionalFilesLabel";
            this._additionalFilesLabel.Size = new System.Drawing.Size(77, 13);
            this._additionalFilesLabel.TabIndex = 25;
            this._additionalFilesLabel.Text = "Additional &files:";
            // 
            // _verticalIndustriesTextBox
            // 
            this._verticalIndustriesTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._verticalIndustriesTextBox.Location = new System.Drawing.Point(105, 301);
            this._verticalIndustriesTextBox.Name = "_verticalIndustriesTextBox";
            this._verticalIndustriesTextBox.Size = new System.Drawing.Size(450, 20);
            this._verticalIndustriesTextBox.TabIndex = 24;
            // 
            // _verticalIndustriesLabel
            // 
            this._verticalIndustriesLabel.AutoSize = true;
            this._verticalIndustriesLabel.Location = new System.Drawing.Point(6, 304);
            this._verticalIndustriesLabel.Name = "_verticalIndustriesLabel";
            this._verticalIndustriesLabel.Size = new System.Drawing.Size(92, 13);
            this._verticalIndustriesLabel.TabIndex = 23;
            this._verticalIndustriesLabel.Text = "V&ertical industries:";
            // 
            // _platformsTextBox
            // 
            this._platformsTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._platformsTextBox.Location = new System.Drawing.Point(105, 275);
            this._platformsTextBox.Name = "_platformsTextBox";
            this._platformsTextBox.Size = new System.Drawing.Size(450, 20);
            this._platformsTextBox.TabIndex = 22;
            // 
            // _platformsLabel
            // 
            this._platformsLabel.AutoSize = true;
            this._platformsLabel.Location = new System.Drawing.Point(6, 278);
            this._platformsLabel.Name = "_platformsLabel";
            this._platformsLabel.Size = new System.Drawing.Size(53, 13);
            this._platformsLabel.TabIndex = 21;
            this._platformsLabel.Text = "&Platforms:";
            // 
            // _hardwareTextBox
            // 
            this._hardwareTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._hardwareTextBox.Location = new System.Drawing.Point(105, 249);
            this._hardwareTextBox.Name = "_hardwareTextBox";
            this._hardwareTextBox.Size = new System.Drawing.Size(450, 20);
            this._hardwareTextBox.TabIndex = 20;
            // 
            // _hardwareLabel
            // 
            this._hardwareLabel.AutoSize = true;
            this._hardwareLabel.Location = new System.Drawing.Point(6, 252);
            this._hardwareLabel.Name = "_hardwareLabel";
            this._hardwareLabel.Size = new System.Drawing.Size(53, 13);
            this._hardwareLabel.TabIndex = 19;
            this._hardwareLabel.Text = "&Hardware";
            // 
            // _aspectRatiosTextBox
            // 
            this._aspectRatiosTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._aspectRatiosTextBox.Location = new System.Drawing.Point(105, 223);
            this._aspectRatiosTextBox.Name = "_aspectRatiosTextBox";
            this._aspectRatiosTextBox.Size = new System.Drawing.Size(450, 20);
            this._aspectRatiosTextBox.TabIndex = 18;
            // 
            // _aspectRatiosLabel
            // 
            this._aspectRatiosLabel.AutoSize = true;
            this._aspectRatiosLabel.Location = new System.Drawing.Point(6, 226);
            this._aspectRatiosLabel.Name = "_aspectRatiosLabel";
            this._aspectRatiosLabel.Size = new System.Drawing.Size(71, 13);
            this._aspectRatiosLabel.TabIndex = 17;
            this._aspectRatiosLabel.Text = "&Aspect ratios:";
            // 
            // _resolutionsTextBox
            // 
            this._resolutionsTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._resolutionsTextBox.Location = new System.Drawing.Point(105, 197);
            this._resolutionsTextBox.Name = "_resolutionsTextBox";
            this._resolutionsTextBox.Size = new System.Drawing.Size(450, 20);
            this._resolutionsTextBox.TabIndex = 16;
            // 
            // _resolutionsLabel
            // 
            this._resolutionsLabel.AutoSize = true;
            this._resolutionsLabel.Location = new System.Drawing.Point(6, 200);
            this._resolutionsLabel.Name = "_resolutionsLabel";
            this._resolutionsLabel.Size = new System.Drawing.Size(65, 13);
            this._resolutionsLabel.TabIndex = 15;
            this._resolutionsLabel.Text = "&Resolutions:";
            // 
            // _iconsRemoveButton
            // 
            this._iconsRemoveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._iconsRemoveButton.Image = global::ContentManager.UI.Properties.Resources.removeIcon;
            this._iconsRemoveButton.Location = new System.Drawing.Point(531, 169);
            this._iconsRemoveButton.Margin = new System.Windows.Forms.Padding(0);
            this._iconsRemoveButton.Name = "_iconsRemoveButton";
            this._iconsRemoveButton.Size = new System.Drawing.Size(24, 24);
            this._iconsRemoveButton.TabIndex = 14;
            this._iconsRemoveButton.UseVisualStyleBackColor = true;
            this._iconsRemoveButton.Click += new System.EventHandler(this.IconsRemoveButton_Click);
            // 
            // _iconsComboBox
            // 
            this._iconsComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._iconsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._iconsComboBox.FormattingEnabled = true;
            this._iconsComboBox.Location = new System.Drawing.Point(105, 170);
            this._iconsComboBox.Name = "_iconsComboBox";
            this._iconsComboBox.Size = new System.Drawing.Size(398, 21);
            this._iconsComboBox.TabIndex = 12;
            this._iconsComboBox.SelectedIndexChanged += new System.EventHandler(this.IconFilesComboBox_SelectedIndexChanged);
            // 
            // _iconsAddButton
            // 
            this._iconsAddButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._iconsAddButton.Image = global::ContentManager.UI.Properties.Resources.addIcon;
            this._iconsAddButton.Location = new System.Drawing.Point(506, 169);
            this._iconsAddButton.Margin = new System.Windows.Forms.Padding(0);
            this._iconsAddButton.Name = "_iconsAddButton";
            this._iconsAddButton.Size = new System.Drawing.Size(24, 24);
            this._iconsAddButton.TabIndex = 13;
            this._iconsAddButton.UseVisualStyleBackColor = true;
            this._iconsAddButton.Click += new System.EventHandler(this.IconsAddButton_Click);
            // 
            // _iconsLabel
            // 
            this._iconsLabel.AutoSize = true;
            this._iconsLabel.Location = new System.Drawing.Point(6, 173);
            this._iconsLabel.Name = "_iconsLabel";
            this._iconsLabel.Size = new System.Drawing.Size(36, 13);
            this._iconsLabel.TabIndex = 11;
            this._iconsLabel.Text = "Icon&s:";
            // 
            // _documentationBrowseButton
            // 
            this._documentationBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._documentationBrowseButton.Location = new System.Drawing.Point(531, 143);
            this._documentationBrowseButton.Margin = new System.Windows.Forms.Padding(0);
            this._documentationBrowseButton.Name = "_documentationBrowseButton";
            this._documentationBrowseButton.Size = new System.Drawing.Size(24, 22);
            this._documentationBrowseButton.TabIndex = 10;
            this._documentationBrowseButton.Text = "...";
            this._documentationBrowseButton.UseVisualStyleBackColor = true;
            this._documentationBrowseButton.Click += new System.EventHandler(this.DocumentationBrowseButton_Click);
            // 
            // _documentationTextBox
            // 
            this._documentationTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._documentationTextBox.Location = new System.Drawing.Point(105, 144);
            this._documentationTextBox.Name = "_documentationTextBox";
            this._documentationTextBox.Size = new System.Drawing.Size(425, 20);
            this._documentationTextBox.TabIndex = 9;
            // 
            // _documentationLabel
            // 
            this._documentationLabel.AutoSize = true;
            this._documentationLabel.Location = new System.Drawing.Point(6, 147);
            this._documentationLabel.Name = "_documentationLabel";
            this._documentationLabel.Size = new System.Drawing.Size(82, 13);
            this._documentationLabel.TabIndex = 8;
            this._documentationLabel.Text = "Do&cumentation:";
            // 
            // _conditionErrorProvider
            // 
            this._conditionErrorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this._conditionErrorProvider.ContainerControl = this;
            // 
            // _parameterControl
            // 
            this._parameterControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._parameterControl.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
            this._parameterControl.Location = new System.Drawing.Point(9, 19);
            this._parameterControl.Name = "_parameterControl";
            this._parameterControl.Size = new System.Drawing.Size(519, 106);
            this._parameterControl.TabIndex = 0;
            // 
            // PublishAppControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._propertiesGroupBox);
            this.Controls.Add(this._parametersGroupBox);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "PublishAppControl";
            this.Size = new System.Drawing.Size(567, 526);
            this._parametersGroupBox.ResumeLayout(false);
            this._propertiesGroupBox.ResumeLayout(false);
            this._propertiesGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._conditionErrorProvider)).EndInit();
            this.ResumeLayout(false);

		}
		
        private System.Windows.Forms.Label _nameLabel;
		private System.Windows.Forms.TextBox _nameTextBox;
		private System.Windows.Forms.TextBox _versionTextBox;
		private System.Windows.Forms.Label _versionLabel;
		private System.Windows.Forms.TextBox _descriptionTextBox;
		private System.Windows.Forms.Label _descriptionLabel;
		private System.Windows.Forms.TextBox _tagsTextBox;
		private System.Windows.Forms.Label _tagsLabel;
		private System.Windows.Forms.GroupBox _parametersGroupBox;
		private System.Windows.Forms.GroupBox _propertiesGroupBox;
		private AppParameterControl _parameterControl;
        private System.Windows.Forms.TextBox _documentationTextBox;
        private System.Windows.Forms.Label _documentationLabel;
        private System.Windows.Forms.Button _documentationBrowseButton;
        private System.Windows.Forms.Button _iconsAddButton;
        private System.Windows.Forms.Label _iconsLabel;
        private System.Windows.Forms.ComboBox _iconsComboBox;
        private System.Windows.Forms.Button _iconsRemoveButton;
        private System.Windows.Forms.TextBox _aspectRatiosTextBox;
        private System.Windows.Forms.Label _aspectRatiosLabel;
        private System.Windows.Forms.TextBox _resolutionsTextBox;
        private System.Windows.Forms.Label _resolutionsLabel;
        private System.Windows.Forms.TextBox _platformsTextBox;
        private System.Windows.Forms.Label _platformsLabel;
        private System.Windows.Forms.TextBox _hardwareTextBox;
        private System.Windows.Forms.Label _hardwareLabel;
        private System.Windows.Forms.TextBox _verticalIndustriesTextBox;
        private System.Windows.Forms.Label _verticalIndustriesLabel;
        private System.Windows.Forms.Button _addParameterButton;
        private System.Windows.Forms.Button _removeParameterButton;
        private System.Windows.Forms.Button _additionalFilesRemoveButton;
        private System.Windows.Forms.ComboBox _additionalFilesComboBox;
        private System.Windows.Forms.Button _additionalFilesAddButton;
        private System.Windows.Forms.Label _additionalFilesLabel;
        private System.Windows.Forms.Button _moveParameterDownButton;
        private System.Windows.Forms.Button _moveParameterUpButton;
        private System.Windows.Forms.TextBox _conditionTextBox;
        private System.Windows.Forms.Label _conditionTextLabel;
        private System.Windows.Forms.ErrorProvider _conditionErrorProvider;

        #endregion
    }
}

#pragma warning restore 168, 108, 114
