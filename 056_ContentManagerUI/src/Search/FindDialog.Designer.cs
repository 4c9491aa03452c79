namespace ContentManager.UI.Search;

partial class FindDialog
{
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button _closeButton;
    private FindResultsControl _findResultsControl;
    private System.Windows.Forms.Button _findButton;
    private System.Windows.Forms.ComboBox _findTextComboBox;
    private System.Windows.Forms.Label _findLabel;
    private System.Windows.Forms.FlowLayoutPanel _flowLayoutPanel;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        _closeButton = new System.Windows.Forms.Button();
        _findResultsControl = new FindResultsControl();
        _findButton = new System.Windows.Forms.Button();
        _findTextComboBox = new System.Windows.Forms.ComboBox();
        _findLabel = new System.Windows.Forms.Label();
        _flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
        _flowLayoutPanel.SuspendLayout();
        SuspendLayout();
        // 
        // _findTextComboBox
        // 
        _findTextComboBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        _findTextComboBox.FormattingEnabled = true;
        _findTextComboBox.Location = new System.Drawing.Point(139, 9);
        _findTextComboBox.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
        _findTextComboBox.Name = "_findTextComboBox";
        _findTextComboBox.Size = new System.Drawing.Size(220, 23);
        _findTextComboBox.TabIndex = 1;
        // 
        // _findButton
        // 
        _findButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom;
        _findButton.Location = new System.Drawing.Point(367, 9);
        _findButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
        _findButton.Name = "_findButton";
        _findButton.Size = new System.Drawing.Size(88, 23);
        _findButton.TabIndex = 2;
        _findButton.Text = "&Find";
        _findButton.UseVisualStyleBackColor = true;
        _findButton.Click += FindButton_Click;
        // 
        // _findLabel
        // 
        _findLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom;
        _findLabel.AutoSize = true;
        _findLabel.Location = new System.Drawing.Point(0, 6);
        _findLabel.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
        _findLabel.Name = "_findLabel";
        _findLabel.Padding = new System.Windows.Forms.Padding(9, 5, 0, 0);
        _findLabel.Size = new System.Drawing.Size(131, 29);
        _findLabel.TabIndex = 3;
        _findLabel.Text = "F&ind items containing";
        // 
        // _closeButton
        // 
        _closeButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        _closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
        _closeButton.Location = new System.Drawing.Point(356, 291);
        _closeButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
        _closeButton.Name = "_closeButton";
        _closeButton.Size = new System.Drawing.Size(98, 27);
        _closeButton.TabIndex = 4;
        _closeButton.Text = "Close";
        _closeButton.UseVisualStyleBackColor = true;
        _closeButton.Click += CloseButton_Click;
        // 
        // _findResultsControl
        // 
        _findResultsControl.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        _findResultsControl.Controller = null;
        _findResultsControl.Location = new System.Drawing.Point(8, 53);
        _findResultsControl.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
        _findResultsControl.Name = "_findResultsControl";
        _findResultsControl.ShowDeleteInText = true;
        _findResultsControl.Size = new System.Drawing.Size(448, 221);
        _findResultsControl.TabIndex = 5;
        // 
        // _flowLayoutPanel
        // 
        _flowLayoutPanel.Controls.Add(_findLabel);
        _flowLayoutPanel.Controls.Add(_findTextComboBox);
        _flowLayoutPanel.Controls.Add(_findButton);
        _flowLayoutPanel.Dock = System.Windows.Forms.DockStyle.Top;
        _flowLayoutPanel.Location = new System.Drawing.Point(0, 0);
        _flowLayoutPanel.Name = "_flowLayoutPanel";
        _flowLayoutPanel.Padding = new System.Windows.Forms.Padding(0, 6, 0, 0);
        _flowLayoutPanel.Size = new System.Drawing.Size(468, 46);
        _flowLayoutPanel.TabIndex = 0;
        _flowLayoutPanel.WrapContents = false;
        // 
        // FindDialog
        // 
        AcceptButton = _findButton;
        AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        CancelButton = _closeButton;
        ClientSize = new System.Drawing.Size(468, 331);
        Controls.Add(_flowLayoutPanel);
        Controls.Add(_findResultsControl);
        Controls.Add(_closeButton);
        Icon = Properties.Resources.ContentManagerClient;
        Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
        MinimumSize = new System.Drawing.Size(484, 370);
        Name = "FindDialog";
        ShowInTaskbar = false;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        Text = "Find";
        _flowLayoutPanel.ResumeLayout(false);
        _flowLayoutPanel.PerformLayout();
        ResumeLayout(false);
    }
}
