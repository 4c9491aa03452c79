/*
 * Hosts a variables editor in a dialog with OK and Cancel buttons and passes Variables,
 * ImplicitVariables and Level straight through to that editor. The constructor restores the size
 * kept in user settings, and closing commits the current cell and stores the size back.
 */
using System;
using System.Collections.Generic;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels;

namespace ContentManager.UI.Forms.Variables;

public class VariablesDialog : System.Windows.Forms.Form
{
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Button okButton;
    private System.Windows.Forms.Button cancelButton;
    private VariablesControl _variablesControl;

    public VariablesDialog(UISettings uiSettings, IDialogFactory dialogFactory)
    {
        // Must run first because it creates _variablesControl, which the lines below configure.
        InitializeComponent();

        UserSettings = uiSettings.UserSettings;
        var size = UserSettings.VariablesDialogSize;
        // An empty size leaves the designer's size in place.
        if (!size.IsEmpty)
        {
            Size = size;
        }

        _variablesControl.UISettings = uiSettings;
        _variablesControl.DialogFactory = dialogFactory;
        _variablesControl.CanEditTextFormat = true;
        _variablesControl.CanEditTable = true;
    }

    private IUserSettings UserSettings { get; }

    public IDictionary<string, string> Variables
    {
        get => _variablesControl.Variables;
        set => _variablesControl.Variables = value;
    }

    public IDictionary<string, Tuple<DataModel.ILevel, string>> ImplicitVariables
    {
        get => _variablesControl.ImplicitVariables;
        set => _variablesControl.ImplicitVariables = value;
    }

    public DataModel.ILevel Level
    {
        get => _variablesControl.Level;
        set => _variablesControl.Level = value;
    }
    protected override void OnFormClosing(System.Windows.Forms.FormClosingEventArgs e)
    {
        // Runs on every close, whether by OK, Cancel or the close box, before the base closing
        // logic.
        _variablesControl.CommitCurrentCell();
        // The size is kept even when the dialog is cancelled.
        UserSettings.VariablesDialogSize = Size;
        base.OnFormClosing(e);
    }

    /// <summary>
    ///  Clean up any resources being used.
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
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VariablesDialog));
        this.okButton = new System.Windows.Forms.Button();
        this.cancelButton = new System.Windows.Forms.Button();
        this._variablesControl = new VariablesControl();
        SuspendLayout();
        // 
        // okButton
        // 
        this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.okButton.Location = new System.Drawing.Point(124, 238);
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
        this.cancelButton.Location = new System.Drawing.Point(205, 238);
        this.cancelButton.Name = "cancelButton";
        this.cancelButton.Size = new System.Drawing.Size(75, 23);
        this.cancelButton.TabIndex = 2;
        this.cancelButton.Text = "Cancel";
        this.cancelButton.UseVisualStyleBackColor = true;
        // 
        // _variablesControl
        // 
        this._variablesControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
        this._variablesControl.Level = null;
        this._variablesControl.Location = new System.Drawing.Point(8, 10);
        this._variablesControl.Name = "_variablesControl";
        this._variablesControl.Size = new System.Drawing.Size(272, 222);
        this._variablesControl.TabIndex = 0;
        // 
        // VariablesDialog
        // 
        this.AcceptButton = this.okButton;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.cancelButton;
        this.ClientSize = new System.Drawing.Size(292, 273);
        this.Controls.Add(this._variablesControl);
        this.Controls.Add(this.cancelButton);
        this.Controls.Add(this.okButton);
        this.Icon = global::ContentManager.UI.Forms.Properties.Resources.ContentManagerClient;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "VariablesDialog";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Variables";
        ResumeLayout(false);
    }
    #endregion

}
