namespace ContentManager.UI.Forms.LiveData;

partial class FreeFormTextControl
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

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FreeFormTextControl));
            this.SuspendLayout();
            // 
            // FreeFormTextControl
            // 
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "FreeFormTextControl";
            this.Size = new System.Drawing.Size(169, 147);
            this.ResumeLayout(false);

    }
}
