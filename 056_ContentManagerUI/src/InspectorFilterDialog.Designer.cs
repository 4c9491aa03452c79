namespace ContentManager.UI
{
    partial class InspectorFilterDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            label1 = new System.Windows.Forms.Label();
            groupBox2 = new System.Windows.Forms.GroupBox();
            deployNetworkNoCacheCheckBox = new System.Windows.Forms.CheckBox();
            deployNetworkCheckBox = new System.Windows.Forms.CheckBox();
            deployDownloadCheckBox = new System.Windows.Forms.CheckBox();
            deployCopyCheckBox = new System.Windows.Forms.CheckBox();
            groupBox1 = new System.Windows.Forms.GroupBox();
            behaviorInteractivityCheckBox = new System.Windows.Forms.CheckBox();
            behaviorRowInteractivityCheckBox = new System.Windows.Forms.CheckBox();
            behaviorScriptsOnlyCheckBox = new System.Windows.Forms.CheckBox();
            behaviorTriggersCheckBox = new System.Windows.Forms.CheckBox();
            variablesCheckedListBox = new System.Windows.Forms.CheckedListBox();
            cancelButton = new System.Windows.Forms.Button();
            okButton = new System.Windows.Forms.Button();
            selectAllVariablesButton = new System.Windows.Forms.Button();
            deselectAllVariablesButton = new System.Windows.Forms.Button();
            variablesGroupBox = new System.Windows.Forms.GroupBox();
            conditionsCheckBox = new System.Windows.Forms.CheckBox();
            groupBox3 = new System.Windows.Forms.GroupBox();
            joinsCheckBox = new System.Windows.Forms.CheckBox();
            expressionsCheckBox = new System.Windows.Forms.CheckBox();
            selectAllOptionsButton = new System.Windows.Forms.Button();
            deselectAllOptionsButton = new System.Windows.Forms.Button();
            deployAskCheckBox = new System.Windows.Forms.CheckBox();
            groupBox2.SuspendLayout();
            groupBox1.SuspendLayout();
            variablesGroupBox.SuspendLayout();
            groupBox3.SuspendLayout();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(13, 139);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(0, 13);
            label1.TabIndex = 9;
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(deployAskCheckBox);
            groupBox2.Controls.Add(deployNetworkNoCacheCheckBox);
            groupBox2.Controls.Add(deployNetworkCheckBox);
            groupBox2.Controls.Add(deployDownloadCheckBox);
            groupBox2.Controls.Add(deployCopyCheckBox);
            groupBox2.Location = new System.Drawing.Point(441, 13);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new System.Drawing.Size(200, 151);
            groupBox2.TabIndex = 12;
            groupBox2.TabStop = false;
            groupBox2.Text = "Deployment Behaviors";
            // 
            // deployNetworkNoCacheCheckBox
            // 
            deployNetworkNoCacheCheckBox.AutoSize = true;
            deployNetworkNoCacheCheckBox.Location = new System.Drawing.Point(15, 95);
            deployNetworkNoCacheCheckBox.Name = "deployNetworkNoCacheCheckBox";
            deployNetworkNoCacheCheckBox.Size = new System.Drawing.Size(172, 17);
            deployNetworkNoCacheCheckBox.TabIndex = 8;
            deployNetworkNoCacheCheckBox.Text = "Use Network - Cache Disabled";
            deployNetworkNoCacheCheckBox.UseVisualStyleBackColor = true;
            // 
            // deployNetworkCheckBox
            // 
            deployNetworkCheckBox.AutoSize = true;
            deployNetworkCheckBox.Location = new System.Drawing.Point(15, 72);
            deployNetworkCheckBox.Name = "deployNetworkCheckBox";
            deployNetworkCheckBox.Size = new System.Drawing.Size(88, 17);
            deployNetworkCheckBox.TabIndex = 7;
            deployNetworkCheckBox.Text = "Use Network";
            deployNetworkCheckBox.UseVisualStyleBackColor = true;
            // 
            // deployDownloadCheckBox
            // 
            deployDownloadCheckBox.AutoSize = true;
            deployDownloadCheckBox.Location = new System.Drawing.Point(15, 118);
            deployDownloadCheckBox.Name = "deployDownloadCheckBox";
            deployDownloadCheckBox.Size = new System.Drawing.Size(74, 17);
            deployDownloadCheckBox.TabIndex = 6;
            deployDownloadCheckBox.Text = "Download";
            deployDownloadCheckBox.UseVisualStyleBackColor = true;
            // 
            // deployCopyCheckBox
            // 
            deployCopyCheckBox.AutoSize = true;
            deployCopyCheckBox.Location = new System.Drawing.Point(15, 49);
            deployCopyCheckBox.Name = "deployCopyCheckBox";
            deployCopyCheckBox.Size = new System.Drawing.Size(50, 17);
            deployCopyCheckBox.TabIndex = 4;
            deployCopyCheckBox.Text = "Copy";
            deployCopyCheckBox.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(behaviorInteractivityCheckBox);
            groupBox1.Controls.Add(behaviorRowInteractivityCheckBox);
            groupBox1.Controls.Add(behaviorScriptsOnlyCheckBox);
            groupBox1.Controls.Add(behaviorTriggersCheckBox);
            groupBox1.Location = new System.Drawing.Point(235, 13);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(200, 151);
            groupBox1.TabIndex = 11;
            groupBox1.TabStop = false;
            groupBox1.Text = "Behaviors";
            // 
            // behaviorInteractivityCheckBox
            // 
            behaviorInteractivityCheckBox.AutoSize = true;
            behaviorInteractivityCheckBox.Location = new System.Drawing.Point(18, 49);
            behaviorInteractivityCheckBox.Name = "behaviorInteractivityCheckBox";
            behaviorInteractivityCheckBox.Size = new System.Drawing.Size(80, 17);
            behaviorInteractivityCheckBox.TabIndex = 7;
            behaviorInteractivityCheckBox.Text = "Interactivity";
            behaviorInteractivityCheckBox.UseVisualStyleBackColor = true;
            // 
            // behaviorRowInteractivityCheckBox
            // 
            behaviorRowInteractivityCheckBox.AutoSize = true;
            behaviorRowInteractivityCheckBox.Location = new System.Drawing.Point(18, 72);
            behaviorRowInteractivityCheckBox.Name = "behaviorRowInteractivityCheckBox";
            behaviorRowInteractivityCheckBox.Size = new System.Drawing.Size(105, 17);
            behaviorRowInteractivityCheckBox.TabIndex = 6;
            behaviorRowInteractivityCheckBox.Text = "Row Interactivity";
            behaviorRowInteractivityCheckBox.UseVisualStyleBackColor = true;
            // 
            // behaviorScriptsOnlyCheckBox
            // 
            behaviorScriptsOnlyCheckBox.AutoSize = true;
            behaviorScriptsOnlyCheckBox.Location = new System.Drawing.Point(18, 95);
            behaviorScriptsOnlyCheckBox.Name = "behaviorScriptsOnlyCheckBox";
            behaviorScriptsOnlyCheckBox.Size = new System.Drawing.Size(82, 17);
            behaviorScriptsOnlyCheckBox.TabIndex = 5;
            behaviorScriptsOnlyCheckBox.Text = "Scripts Only";
            behaviorScriptsOnlyCheckBox.UseVisualStyleBackColor = true;
            // 
            // behaviorTriggersCheckBox
            // 
            behaviorTriggersCheckBox.AutoSize = true;
            behaviorTriggersCheckBox.Location = new System.Drawing.Point(18, 26);
            behaviorTriggersCheckBox.Name = "behaviorPlayTriggersCheckBox";
            behaviorTriggersCheckBox.Size = new System.Drawing.Size(87, 17);
            behaviorTriggersCheckBox.TabIndex = 4;
            behaviorTriggersCheckBox.Text = "Triggers";
            behaviorTriggersCheckBox.UseVisualStyleBackColor = true;
            // 
            // variablesCheckedListBox
            // 
            variablesCheckedListBox.CheckOnClick = true;
            variablesCheckedListBox.FormattingEnabled = true;
            variablesCheckedListBox.Location = new System.Drawing.Point(19, 34);
            variablesCheckedListBox.Name = "variablesCheckedListBox";
            variablesCheckedListBox.Size = new System.Drawing.Size(204, 199);
            variablesCheckedListBox.TabIndex = 14;
            variablesCheckedListBox.ItemCheck += variablesCheckedListBox_ItemCheck;
            // 
            // cancelButton
            // 
            cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            cancelButton.Location = new System.Drawing.Point(566, 284);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 15;
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            okButton.Location = new System.Drawing.Point(485, 284);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(75, 23);
            okButton.TabIndex = 16;
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += okButton_Click;
            // 
            // selectAllVariablesButton
            // 
            selectAllVariablesButton.Location = new System.Drawing.Point(6, 227);
            selectAllVariablesButton.Name = "selectAllVariablesButton";
            selectAllVariablesButton.Size = new System.Drawing.Size(100, 23);
            selectAllVariablesButton.TabIndex = 17;
            selectAllVariablesButton.Text = "Check All";
            selectAllVariablesButton.UseVisualStyleBackColor = true;
            selectAllVariablesButton.Click += checkAllVariablesButton_Click;
            // 
            // deselectAllVariablesButton
            // 
            deselectAllVariablesButton.Location = new System.Drawing.Point(110, 227);
            deselectAllVariablesButton.Name = "deselectAllVariablesButton";
            deselectAllVariablesButton.Size = new System.Drawing.Size(100, 23);
            deselectAllVariablesButton.TabIndex = 18;
            deselectAllVariablesButton.Text = "Uncheck All";
            deselectAllVariablesButton.UseVisualStyleBackColor = true;
            deselectAllVariablesButton.Click += uncheckAllVariablesButton_Click;
            // 
            // variablesGroupBox
            // 
            variablesGroupBox.Controls.Add(deselectAllVariablesButton);
            variablesGroupBox.Controls.Add(selectAllVariablesButton);
            variablesGroupBox.Location = new System.Drawing.Point(13, 13);
            variablesGroupBox.Name = "variablesGroupBox";
            variablesGroupBox.Size = new System.Drawing.Size(216, 260);
            variablesGroupBox.TabIndex = 19;
            variablesGroupBox.TabStop = false;
            variablesGroupBox.Text = "Variables ({0} checked)";
            // 
            // conditionsCheckBox
            // 
            conditionsCheckBox.AutoSize = true;
            conditionsCheckBox.Location = new System.Drawing.Point(17, 29);
            conditionsCheckBox.Name = "conditionsCheckBox";
            conditionsCheckBox.Size = new System.Drawing.Size(75, 17);
            conditionsCheckBox.TabIndex = 20;
            conditionsCheckBox.Text = "Conditions";
            conditionsCheckBox.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(joinsCheckBox);
            groupBox3.Controls.Add(expressionsCheckBox);
            groupBox3.Controls.Add(conditionsCheckBox);
            groupBox3.Location = new System.Drawing.Point(236, 170);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new System.Drawing.Size(199, 103);
            groupBox3.TabIndex = 21;
            groupBox3.TabStop = false;
            groupBox3.Text = "Miscellaneous";
            // 
            // joinsCheckBox
            // 
            joinsCheckBox.AutoSize = true;
            joinsCheckBox.Location = new System.Drawing.Point(17, 75);
            joinsCheckBox.Name = "joinsCheckBox";
            joinsCheckBox.Size = new System.Drawing.Size(50, 17);
            joinsCheckBox.TabIndex = 22;
            joinsCheckBox.Text = "Joins";
            joinsCheckBox.UseVisualStyleBackColor = true;
            // 
            // expressionsCheckBox
            // 
            expressionsCheckBox.AutoSize = true;
            expressionsCheckBox.Location = new System.Drawing.Point(17, 52);
            expressionsCheckBox.Name = "expressionsCheckBox";
            expressionsCheckBox.Size = new System.Drawing.Size(82, 17);
            expressionsCheckBox.TabIndex = 21;
            expressionsCheckBox.Text = "Expressions";
            expressionsCheckBox.UseVisualStyleBackColor = true;
            // 
            // selectAllOptionsButton
            // 
            selectAllOptionsButton.Location = new System.Drawing.Point(441, 180);
            selectAllOptionsButton.Name = "selectAllOptionsButton";
            selectAllOptionsButton.Size = new System.Drawing.Size(100, 23);
            selectAllOptionsButton.TabIndex = 22;
            selectAllOptionsButton.Text = "Check All";
            selectAllOptionsButton.UseVisualStyleBackColor = true;
            selectAllOptionsButton.Click += selectAllOptionsButton_Click;
            // 
            // deselectAllOptionsButton
            // 
            deselectAllOptionsButton.Location = new System.Drawing.Point(441, 209);
            deselectAllOptionsButton.Name = "deselectAllOptionsButton";
            deselectAllOptionsButton.Size = new System.Drawing.Size(100, 23);
            deselectAllOptionsButton.TabIndex = 23;
            deselectAllOptionsButton.Text = "Uncheck All";
            deselectAllOptionsButton.UseVisualStyleBackColor = true;
            deselectAllOptionsButton.Click += deselectAllOptionsButton_Click;
            // 
            // deployAskCheckBox
            // 
            deployAskCheckBox.AutoSize = true;
            deployAskCheckBox.Location = new System.Drawing.Point(15, 26);
            deployAskCheckBox.Name = "deployAskCheckBox";
            deployAskCheckBox.Size = new System.Drawing.Size(44, 17);
            deployAskCheckBox.TabIndex = 9;
            deployAskCheckBox.Text = "Ask";
            deployAskCheckBox.UseVisualStyleBackColor = true;
            // 
            // InspectorFilterDialog
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(656, 314);
            Controls.Add(deselectAllOptionsButton);
            Controls.Add(selectAllOptionsButton);
            Controls.Add(groupBox3);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            Controls.Add(variablesCheckedListBox);
            Controls.Add(groupBox2);
            Controls.Add(groupBox1);
            Controls.Add(label1);
            Controls.Add(variablesGroupBox);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "InspectorFilterDialog";
            Text = "Content Filters";
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            variablesGroupBox.ResumeLayout(false);
            groupBox3.ResumeLayout(false);
            groupBox3.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.CheckBox deployNetworkNoCacheCheckBox;
        private System.Windows.Forms.CheckBox deployNetworkCheckBox;
        private System.Windows.Forms.CheckBox deployDownloadCheckBox;
        private System.Windows.Forms.CheckBox deployCopyCheckBox;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox behaviorInteractivityCheckBox;
        private System.Windows.Forms.CheckBox behaviorRowInteractivityCheckBox;
        private System.Windows.Forms.CheckBox behaviorScriptsOnlyCheckBox;
        private System.Windows.Forms.CheckBox behaviorTriggersCheckBox;
        private System.Windows.Forms.CheckedListBox variablesCheckedListBox;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button selectAllVariablesButton;
        private System.Windows.Forms.Button deselectAllVariablesButton;
        private System.Windows.Forms.GroupBox variablesGroupBox;
        private System.Windows.Forms.CheckBox conditionsCheckBox;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.CheckBox expressionsCheckBox;
        private System.Windows.Forms.CheckBox joinsCheckBox;
        private System.Windows.Forms.Button selectAllOptionsButton;
        private System.Windows.Forms.Button deselectAllOptionsButton;
        private System.Windows.Forms.CheckBox deployAskCheckBox;
    }
}
