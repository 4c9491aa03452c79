/*
 * Binds an HtmlContent's ShowScrollBars flag to one check box: Read casts the item to HtmlContent
 * and sets the box from the flag, and Write copies the box's state back.
 */
using System.ComponentModel;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI
{
	public class ScrollableContentPropertiesControl : EntityPropertiesControl
	{
		public ScrollableContentPropertiesControl()
		{
			this.InitializeComponent();
		}

		public override void Read(object item, IDataProviderHelper provider)
		{
			base.Read(item, provider);
			var content = (HtmlContent)item;
			_showScrollBarsCheckBox.Checked = content.ShowScrollBars;
		}

		/// <summary>
		/// Write sets only ShowScrollBars and does not call base.Write; an item that is not
		/// HtmlContent throws InvalidCastException.
		/// </summary>
		public override void Write(object item)
		{
			((HtmlContent)item).ShowScrollBars = _showScrollBarsCheckBox.Checked;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this._showScrollBarsCheckBox = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// _showScrollBarsCheckBox
			// 
			this._showScrollBarsCheckBox.AutoSize = true;
			this._showScrollBarsCheckBox.Location = new System.Drawing.Point(139, 2);
			this._showScrollBarsCheckBox.Margin = new System.Windows.Forms.Padding(2);
			this._showScrollBarsCheckBox.Name = "_showScrollBarsCheckBox";
			this._showScrollBarsCheckBox.Size = new System.Drawing.Size(100, 17);
			this._showScrollBarsCheckBox.TabIndex = 0;
			this._showScrollBarsCheckBox.Text = "S&how scrollbars";
			this._showScrollBarsCheckBox.UseVisualStyleBackColor = true;
			// 
			// ScrollableContentPropertiesControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._showScrollBarsCheckBox);
			this.Name = "ScrollableContentPropertiesControl";
			this.Size = new System.Drawing.Size(320, 18);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.CheckBox _showScrollBarsCheckBox;
	}
}
