namespace ContentManager.UI.Forms.DynamicUrls
{
    partial class DynamicUrlQueryControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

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
            queryPairPanel = new System.Windows.Forms.TableLayoutPanel();
            SuspendLayout();
            // 
            // queryPairPanel
            // 
            queryPairPanel.AutoScroll = true;
            queryPairPanel.BackColor = System.Drawing.SystemColors.Control;
            queryPairPanel.ColumnCount = 2;
            queryPairPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            queryPairPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            queryPairPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            queryPairPanel.Location = new System.Drawing.Point(0, 0);
            queryPairPanel.Margin = new System.Windows.Forms.Padding(0);
            queryPairPanel.Name = "queryPairPanel";
            queryPairPanel.RowCount = 1;
            queryPairPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            queryPairPanel.Size = new System.Drawing.Size(649, 147);
            queryPairPanel.TabIndex = 7;
            // 
            // DynamicUrlQueryControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(10F, 25F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(queryPairPanel);
            Name = "DynamicUrlQueryControl";
            Size = new System.Drawing.Size(649, 147);
            ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel queryPairPanel;
    }
}
