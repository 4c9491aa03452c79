/*
 * Modal dialog that hosts a marker properties editor inside a group box, with OK and Cancel
 * buttons. The public constructor hands the editor a player context and a new LiveDataContainer
 * built from it. MarkerProperties reads and writes straight through to the editor and substitutes
 * a default instance for null.
 */
using System.ComponentModel;
using System.Windows.Forms;

using ContentManager.DataModel;
using ContentManager.UI.Properties;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;

namespace ContentManager.UI.Wayfinding;

public class YouAreHereMarkerPropertiesDialog : Form
{

    #region fields

    private IContainer components;
    private Button okButton;
    private Button cancelButton;
    private YouAreHereMarkerPropertiesControl youAreHereMarkerPropertiesControl1;
    private GroupBox groupBox1;
    #endregion

    /// <summary>
    /// Chains to the private constructor so that InitializeComponent has created the editor before
    /// it is assigned.
    /// </summary>
    public YouAreHereMarkerPropertiesDialog(IPlayerContext context) : this()
    {
        youAreHereMarkerPropertiesControl1.Context = context;
        youAreHereMarkerPropertiesControl1.MarkerContainer = new LiveDataContainer(context);
    }

    YouAreHereMarkerPropertiesDialog()
    {
        InitializeComponent();
        // Enter triggers OK and Escape triggers Cancel.
        AcceptButton = okButton;
        CancelButton = cancelButton;
    }

    #region Props

    /// <summary>
    /// Clients must check for null.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public YouAreHereMarkerProperties MarkerProperties {
        get => youAreHereMarkerPropertiesControl1.MarkerProperties;
        set => youAreHereMarkerPropertiesControl1.MarkerProperties = value ?? new YouAreHereMarkerProperties();
    }
    #endregion


    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Init

    /// <summary>
    /// The buttons' DialogResult values close the dialog with OK or Cancel without any click
    /// handlers.
    /// </summary>
    void InitializeComponent()
    {
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.youAreHereMarkerPropertiesControl1 = new ContentManager.UI.YouAreHereMarkerPropertiesControl();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(249, 473);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(330, 473);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // youAreHereMarkerPropertiesControl1
            // 
            this.youAreHereMarkerPropertiesControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.youAreHereMarkerPropertiesControl1.Location = new System.Drawing.Point(3, 16);
            this.youAreHereMarkerPropertiesControl1.Margin = new System.Windows.Forms.Padding(2);
            this.youAreHereMarkerPropertiesControl1.MarkerContainer = null;
            this.youAreHereMarkerPropertiesControl1.Name = "youAreHereMarkerPropertiesControl1";
            this.youAreHereMarkerPropertiesControl1.Size = new System.Drawing.Size(385, 434);
            this.youAreHereMarkerPropertiesControl1.TabIndex = 0;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.youAreHereMarkerPropertiesControl1);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(392, 455);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            // 
            // YouAreHereMarkerPropertiesDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(416, 508);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = global::ContentManager.UI.Properties.Resources.ContentManagerClient;
            this.MaximizeBox = false;
            this.Name = "YouAreHereMarkerPropertiesDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Marker Properties";
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

    }

    #endregion
}
