namespace ContentManager.UI.Opening
{
    partial class SplashForm
    {
        System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(SplashForm));
            SuspendLayout();
            // 
            // SplashForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.White;
            ClientSize = new System.Drawing.Size(539, 300);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            Icon = ContentManager.UI.Properties.Resources.ContentManagerClient;
            Name = "SplashForm";
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Content Manager Desktop";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
