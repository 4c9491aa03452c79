/*
 * Edits a play trigger event, which has no settings. The control holds no child controls, always
 * reports itself valid, and builds a new PlayTriggerEvent on each read of Event.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ContentManager.DataModel;

namespace ContentManager.UI.Forms.Triggers;

internal class PlayEventControl : UserControl, IEventControl {
	private IContainer components;


	public PlayEventControl() {
		InitializeComponent();
	}


	/// <summary>
	/// There is nothing to validate, so the state is always valid.
	/// </summary>
	public bool IsValid {
		get {
			return true;
		}
	}


	#region Changed Event
	public event EventHandler Changed;

	protected virtual void OnChanged(EventArgs e) {
		Changed?.Invoke(this, e);
	}
	#endregion

	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public TriggerEvent Event {
		get {
			return new PlayTriggerEvent();
		}
		// Assigning only checks the type, since there are no settings to load.
		set {
			if (value is not PlayTriggerEvent) {
				throw new ArgumentException("value must be of type PlayTriggerEvent");
			}
		}
	}

	public TriggerEvent CreateDefaultEvent() {
		return new PlayTriggerEvent();
	}

	protected override void Dispose(bool disposing) {
		if (disposing && components != null) {
			components.Dispose();
		}

		base.Dispose(disposing);
	}

	#region Designer Generated Code

	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent() {

		this.SuspendLayout();
		// 
		// PlayEventControl
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.Name = "PlayEventControl";
		this.Size = new System.Drawing.Size(149, 28);
		this.ResumeLayout(false);

	}

	#endregion
}
