namespace ContentManager.UI.Forms.LiveData;

partial class FilterRuleValueDialog
{
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    //Windows Form Designer generated code
    private void InitializeComponent()
    {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FilterRuleValueDialog));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.offsetDayUpDown = new System.Windows.Forms.NumericUpDown();
            this.dayRadioButton = new System.Windows.Forms.RadioButton();
            this.offsetDateTimeTimeSpanControl = new ContentManager.UI.Forms.Controls.SimpleTimeSpanControl();
            this.offsetDayCheckBox = new System.Windows.Forms.CheckBox();
            this.offsetDateTimeCheckBox = new System.Windows.Forms.CheckBox();
            this.dateTimeRadioButton = new System.Windows.Forms.RadioButton();
            this.literalValueTextBox = new System.Windows.Forms.TextBox();
            this.literalValueRadioButton = new System.Windows.Forms.RadioButton();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.offsetDayUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.offsetDayUpDown);
            this.groupBox1.Controls.Add(this.dayRadioButton);
            this.groupBox1.Controls.Add(this.offsetDateTimeTimeSpanControl);
            this.groupBox1.Controls.Add(this.offsetDayCheckBox);
            this.groupBox1.Controls.Add(this.offsetDateTimeCheckBox);
            this.groupBox1.Controls.Add(this.dateTimeRadioButton);
            this.groupBox1.Controls.Add(this.literalValueTextBox);
            this.groupBox1.Controls.Add(this.literalValueRadioButton);
            this.groupBox1.Location = new System.Drawing.Point(12, 13);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(355, 171);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(155, 91);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 13);
            this.label1.TabIndex = 9;
            this.label1.Text = "days";
            // 
            // offsetDayUpDown
            // 
            this.offsetDayUpDown.Location = new System.Drawing.Point(96, 89);
            this.offsetDayUpDown.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.offsetDayUpDown.Maximum = new decimal(new int[] {
            366,
            0,
            0,
            0});
            this.offsetDayUpDown.Minimum = new decimal(new int[] {
            366,
            0,
            0,
            -2147483648});
            this.offsetDayUpDown.Name = "offsetDayUpDown";
            this.offsetDayUpDown.Size = new System.Drawing.Size(55, 20);
            this.offsetDayUpDown.TabIndex = 4;
            // 
            // dayRadioButton
            // 
            this.dayRadioButton.AutoSize = true;
            this.dayRadioButton.Location = new System.Drawing.Point(6, 67);
            this.dayRadioButton.Name = "dayRadioButton";
            this.dayRadioButton.Size = new System.Drawing.Size(55, 17);
            this.dayRadioButton.TabIndex = 2;
            this.dayRadioButton.TabStop = true;
            this.dayRadioButton.Text = "&Today";
            this.dayRadioButton.UseVisualStyleBackColor = true;
            this.dayRadioButton.CheckedChanged += new System.EventHandler(this.DayRadioButton_CheckedChanged);
            // 
            // offsetDateTimeTimeSpanControl
            // 
            this.offsetDateTimeTimeSpanControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.offsetDateTimeTimeSpanControl.Location = new System.Drawing.Point(96, 142);
            this.offsetDateTimeTimeSpanControl.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.offsetDateTimeTimeSpanControl.Name = "offsetDateTimeTimeSpanControl";
            this.offsetDateTimeTimeSpanControl.Size = new System.Drawing.Size(191, 21);
            this.offsetDateTimeTimeSpanControl.TabIndex = 7;
            // 
            // offsetDayCheckBox
            // 
            this.offsetDayCheckBox.AutoSize = true;
            this.offsetDayCheckBox.Location = new System.Drawing.Point(24, 90);
            this.offsetDayCheckBox.Name = "offsetDayCheckBox";
            this.offsetDayCheckBox.Size = new System.Drawing.Size(68, 17);
            this.offsetDayCheckBox.TabIndex = 3;
            this.offsetDayCheckBox.Text = "&Offset by";
            this.offsetDayCheckBox.UseVisualStyleBackColor = true;
            this.offsetDayCheckBox.CheckedChanged += new System.EventHandler(this.OffsetDayCheckBox_CheckedChanged);
            // 
            // offsetDateTimeCheckBox
            // 
            this.offsetDateTimeCheckBox.AutoSize = true;
            this.offsetDateTimeCheckBox.Location = new System.Drawing.Point(24, 142);
            this.offsetDateTimeCheckBox.Name = "offsetDateTimeCheckBox";
            this.offsetDateTimeCheckBox.Size = new System.Drawing.Size(68, 17);
            this.offsetDateTimeCheckBox.TabIndex = 6;
            this.offsetDateTimeCheckBox.Text = "Off&set by";
            this.offsetDateTimeCheckBox.UseVisualStyleBackColor = true;
            this.offsetDateTimeCheckBox.CheckedChanged += new System.EventHandler(this.OffsetDateTimeCheckBox_CheckedChanged);
            // 
            // dateTimeRadioButton
            // 
            this.dateTimeRadioButton.AutoSize = true;
            this.dateTimeRadioButton.Location = new System.Drawing.Point(6, 119);
            this.dateTimeRadioButton.Name = "dateTimeRadioButton";
            this.dateTimeRadioButton.Size = new System.Drawing.Size(126, 17);
            this.dateTimeRadioButton.TabIndex = 5;
            this.dateTimeRadioButton.TabStop = true;
            this.dateTimeRadioButton.Text = "&Current date and time";
            this.dateTimeRadioButton.UseVisualStyleBackColor = true;
            this.dateTimeRadioButton.CheckedChanged += new System.EventHandler(this.DateTimeRadioButton_CheckedChanged);
            // 
            // literalValueTextBox
            // 
            this.literalValueTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.literalValueTextBox.Location = new System.Drawing.Point(24, 42);
            this.literalValueTextBox.Name = "literalValueTextBox";
            this.literalValueTextBox.Size = new System.Drawing.Size(325, 20);
            this.literalValueTextBox.TabIndex = 1;
            // 
            // literalValueRadioButton
            // 
            this.literalValueRadioButton.AutoSize = true;
            this.literalValueRadioButton.Location = new System.Drawing.Point(6, 19);
            this.literalValueRadioButton.Name = "literalValueRadioButton";
            this.literalValueRadioButton.Size = new System.Drawing.Size(117, 17);
            this.literalValueRadioButton.TabIndex = 0;
            this.literalValueRadioButton.TabStop = true;
            this.literalValueRadioButton.Text = "&Fixed date and time";
            this.literalValueRadioButton.UseVisualStyleBackColor = true;
            this.literalValueRadioButton.CheckedChanged += new System.EventHandler(this.LiteralValueRadioButton_CheckedChanged);
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(211, 191);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(292, 191);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // FilterRuleValueDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(379, 226);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = global::ContentManager.UI.Forms.Properties.Resources.ContentManagerClient;
            this.Name = "FilterRuleValueDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Filter Value";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.offsetDayUpDown)).EndInit();
            this.ResumeLayout(false);

    }

    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.Button okButton;
    private System.Windows.Forms.Button cancelButton;
    private System.Windows.Forms.TextBox literalValueTextBox;
    private System.Windows.Forms.RadioButton literalValueRadioButton;
    private System.Windows.Forms.RadioButton dateTimeRadioButton;
    private Controls.SimpleTimeSpanControl offsetDateTimeTimeSpanControl;
    private System.Windows.Forms.CheckBox offsetDateTimeCheckBox;
    private System.Windows.Forms.RadioButton dayRadioButton;
    private System.Windows.Forms.CheckBox offsetDayCheckBox;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.NumericUpDown offsetDayUpDown;
}
