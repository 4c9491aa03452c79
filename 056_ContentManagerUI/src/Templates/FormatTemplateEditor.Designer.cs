namespace ContentManager.UI.Templates
{
	partial class FormatTemplateEditor
	{
		/// <summary>
		/// Disposes resources used by the control.
		/// </summary>
		/// <param name="disposing">True to dispose managed resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.BackgroundImage != null)
				{
					System.Drawing.Image tmpImage = this.BackgroundImage;
					this.BackgroundImage = null;
					tmpImage.Dispose();
				}

				if (_originalImage != null)
				{
					System.Drawing.Image tmp = _originalImage;
					_originalImage = null;
					tmp.Dispose();
				}

				if (_backBrush != null)
				{
					System.Drawing.Brush tmp = _backBrush;
					_backBrush = null;
					tmp.Dispose();
				}
			}

			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this._regionContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this._regionContextMenuProperties = new System.Windows.Forms.ToolStripMenuItem();
			this._regionContextMenuBringToFront = new System.Windows.Forms.ToolStripMenuItem();
			this._regionContextMenuSendToBack = new System.Windows.Forms.ToolStripMenuItem();
			this._regionContextMenuSizeToAspectRatio = new System.Windows.Forms.ToolStripMenuItem();
			this._regionContextMenuDuplicate = new System.Windows.Forms.ToolStripMenuItem();
			this._regionContextMenuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this._regionContextMenuDelete = new System.Windows.Forms.ToolStripMenuItem();
			this._regionContextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// _regionContextMenu
			// 
			this._regionContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._regionContextMenuProperties,
            this._regionContextMenuBringToFront,
            this._regionContextMenuSendToBack,
            this._regionContextMenuSizeToAspectRatio,
            this._regionContextMenuDuplicate,
            this._regionContextMenuSeparator1,
            this._regionContextMenuDelete});
			this._regionContextMenu.Name = "_regionContextMenu";
			this._regionContextMenu.Size = new System.Drawing.Size(173, 142);
			// 
			// _regionContextMenuProperties
			// 
			this._regionContextMenuProperties.DoubleClickEnabled = true;
			this._regionContextMenuProperties.Name = "_regionContextMenuProperties";
			this._regionContextMenuProperties.Size = new System.Drawing.Size(172, 22);
			this._regionContextMenuProperties.Text = "&Properties";
			this._regionContextMenuProperties.Click += new System.EventHandler(this.RegionContextMenuProperties_Click);
			// 
			// _regionContextMenuBringToFront
			// 
			this._regionContextMenuBringToFront.Name = "_regionContextMenuBringToFront";
			this._regionContextMenuBringToFront.Size = new System.Drawing.Size(172, 22);
			this._regionContextMenuBringToFront.Text = "&Bring To Front";
			this._regionContextMenuBringToFront.Click += new System.EventHandler(this.RegionContextMenuBringToFront_Click);
			// 
			// _regionContextMenuSendToBack
			// 
			this._regionContextMenuSendToBack.Name = "_regionContextMenuSendToBack";
			this._regionContextMenuSendToBack.Size = new System.Drawing.Size(172, 22);
			this._regionContextMenuSendToBack.Text = "&Send To Back";
			this._regionContextMenuSendToBack.Click += new System.EventHandler(this.RegionContextMenuSendToBack_Click);
			// 
			// _regionContextMenuSizeToAspectRatio
			// 
			this._regionContextMenuSizeToAspectRatio.Name = "_regionContextMenuSizeToAspectRatio";
			this._regionContextMenuSizeToAspectRatio.Size = new System.Drawing.Size(172, 22);
			this._regionContextMenuSizeToAspectRatio.Text = "Size To Aspect Ratio";
			// 
			// _regionContextMenuDuplicate
			// 
			this._regionContextMenuDuplicate.Name = "_regionContextMenuDuplicate";
			this._regionContextMenuDuplicate.Size = new System.Drawing.Size(172, 22);
			this._regionContextMenuDuplicate.Text = "D&uplicate";
			this._regionContextMenuDuplicate.Click += new System.EventHandler(this.RegionContextMenuDuplicate_Click);
			// 
			// _regionContextMenuSeparator1
			// 
			this._regionContextMenuSeparator1.Name = "_regionContextMenuSeparator1";
			this._regionContextMenuSeparator1.Size = new System.Drawing.Size(169, 6);
			// 
			// _regionContextMenuDelete
			// 
			this._regionContextMenuDelete.Name = "_regionContextMenuDelete";
			this._regionContextMenuDelete.Size = new System.Drawing.Size(172, 22);
			this._regionContextMenuDelete.Text = "&Delete";
			this._regionContextMenuDelete.Click += new System.EventHandler(this.RegionContextMenuDelete_Click);
			// 
			// FormatTemplateEditor
			// 
			this.BackColor = System.Drawing.SystemColors.ControlDark;
			this._regionContextMenu.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ContextMenuStrip _regionContextMenu;
		private System.Windows.Forms.ToolStripMenuItem _regionContextMenuProperties;
		private System.Windows.Forms.ToolStripMenuItem _regionContextMenuDelete;
		private System.Windows.Forms.ToolStripMenuItem _regionContextMenuBringToFront;
		private System.Windows.Forms.ToolStripMenuItem _regionContextMenuSendToBack;
		private System.Windows.Forms.ToolStripMenuItem _regionContextMenuSizeToAspectRatio;
		private System.Windows.Forms.ToolStripSeparator _regionContextMenuSeparator1;
		private System.Windows.Forms.ToolStripMenuItem _regionContextMenuDuplicate;
	}
}
