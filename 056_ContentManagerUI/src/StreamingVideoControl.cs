/*
 * Shows an "Is streaming video" check box that edits the deployment behavior of a sibling
 * UrlBasedPropertiesControl instead of a value of its own. Read finds that sibling by name among
 * the parent's direct children, remembers its behavior and subscribes to its StateChanged. After
 * that, the check box writes into the sibling's DynamicUrl and the sibling's changes set the check
 * box, so Write has nothing to copy.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.PropertyControls;

namespace ContentManager.UI
{
	public class StreamingVideoControl : EntityPropertiesControl
	{
		/// <summary>
		/// Null until Read finds a sibling with that name; while it is null, ticking the box only
		/// raises StateChanged.
		/// </summary>
		private UrlBasedPropertiesControl _locationControl;

		private DeploymentBehavior _oldDeploymentBehavior = DeploymentBehavior.Download;

		private System.ComponentModel.IContainer components;

		private CheckBox _streamingVideoCheckBox;

		public StreamingVideoControl()
		{
			InitializeComponent();
		}

		public override void Read(object value, IDataProviderHelper provider)
		{
			base.Read(value, provider);

			Control[] controls = Parent.Controls.Find("UrlBasedPropertiesControl", false);
			if (controls.Length > 0)
			{
				_locationControl = (UrlBasedPropertiesControl)controls[0];
				_oldDeploymentBehavior = _locationControl.DynamicUrl.DeploymentBehavior;

				_locationControl.StateChanged += LocationControl_StateChanged;

				_streamingVideoCheckBox.Checked = _oldDeploymentBehavior == DeploymentBehavior.Stream;
			}
		}

		public override void Write(object value)
		{
		}

		#region Events

		private void CheckBox_CheckedChanged(object sender, EventArgs e)
		{
			CheckBox checkBox = (CheckBox)sender;

			if (_locationControl != null)
			{
				// Unticking restores the remembered behavior, so a non-stream behavior such as
				// Download that was set before ticking comes back after unticking.
				if (checkBox.Checked)
				{
					_locationControl.DynamicUrl.DeploymentBehavior = DeploymentBehavior.Stream;
				}
				else
				{
					//If the old behavior was stream return to default download
					_locationControl.DynamicUrl.DeploymentBehavior =
						  (_oldDeploymentBehavior == DeploymentBehavior.Stream ? DeploymentBehavior.Download : _oldDeploymentBehavior);
				}
			}

			RaiseStateChanged();
		}

		private void LocationControl_StateChanged(object sender, EventArgs e)
		{
			// Setting Checked raises CheckedChanged only when the value changes, and that handler
			// then writes back the behavior just read, so the round trip leaves DynamicUrl as it
			// is.
			if (_locationControl.DynamicUrl.DeploymentBehavior == DeploymentBehavior.Stream)
			{
				_streamingVideoCheckBox.Checked = true;
			}
			else
			{
				//This is required to prevent a change to stream setting from setting the check mark.
				_oldDeploymentBehavior = _locationControl.DynamicUrl.DeploymentBehavior;
				_streamingVideoCheckBox.Checked = false;
			}
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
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
			_streamingVideoCheckBox = new System.Windows.Forms.CheckBox();
			SuspendLayout();
			// 
			// _streamingVideoCheckBox
			// 
			_streamingVideoCheckBox.AutoSize = true;
			_streamingVideoCheckBox.Location = new System.Drawing.Point(5, 1);
			_streamingVideoCheckBox.Name = "_streamingVideoCheckBox";
			_streamingVideoCheckBox.Size = new System.Drawing.Size(111, 17);
			_streamingVideoCheckBox.TabIndex = 2;
			_streamingVideoCheckBox.Text = "Is streaming video";
			_streamingVideoCheckBox.UseVisualStyleBackColor = true;
			_streamingVideoCheckBox.CheckedChanged += new System.EventHandler(CheckBox_CheckedChanged);
			// 
			// StreamingVideoControl
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			Controls.Add(_streamingVideoCheckBox);
			Name = "StreamingVideoControl";
			Size = new System.Drawing.Size(376, 20);
			ResumeLayout(false);
			PerformLayout();
		}
		#endregion
	}
}
