/*
 * Edits a script click behavior: script text, a multicast flag and an optional remote condition.
 * Loading a behavior records both its raw script and the text as the box shows it, so an unedited
 * script is handed back exactly as loaded. Every text change raises Changed, and the checkbox
 * enables the condition controls.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.Shared.Triggers;

namespace ContentManager.UI.Forms.Triggers
{
	internal partial class ScriptBehaviorControl : UserControl, IBehaviorControl
	{
		public ScriptBehaviorControl()
		{
			this.InitializeComponent();

			_isRemoteCheckbox.CheckedChanged+=this._isRemoteCheckbox_CheckedChanged;
			_scriptTextBox.KeyDown+=this._scriptTextBox_KeyDown;
			_scriptTextBox.TextChanged+=this._scriptTextBox_TextChanged;

			// Sets the condition controls' initial enabled state; the checkbox starts unchecked,
			// so they start disabled.
			this.CheckRemoteConditionControls();
		}

		private void _isRemoteCheckbox_CheckedChanged(object sender, EventArgs e)
		{
			CheckRemoteConditionControls();
		}

		private void CheckRemoteConditionControls()
		{
			_remoteConditionLabel.Enabled = _remoteConditionTextBox.Enabled = _isRemoteCheckbox.Checked;
		}

		private void _scriptTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			UiUtil.TextBoxSelectAllText(sender as TextBox, e);
		}

		private void _scriptTextBox_TextChanged(object sender, EventArgs e)
		{
			this.OnChanged(EventArgs.Empty);
		}

		#region IBehaviorControl Members

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsValid
		{
			get
			{
				return true; // we're not going to attempt to validate the script text
			}
		}

		public InteractiveClickBehavior CreateDefaultBehavior()
		{
			return new ExecuteScriptBehavior();
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public InteractiveClickBehavior Behavior
		{
			get
			{
				// If the text was not changed, return the original text so whitespace-only differences don't alter the script.
				bool userChangedText = _scriptTextBox.Text != OriginalUIScriptText;
				// Before the setter runs, OriginalUIScriptText is null and never equals the box's
				// text, so the box's text is returned. After loading, an unedited box returns the
				// raw Script even where the box's form of it differs.
				return new ExecuteScriptBehavior
				{
                    Script = userChangedText ? _scriptTextBox.Text : OriginalScriptText,
					IsRemote = _isRemoteCheckbox.Checked,
                    RemoteProperties = string.IsNullOrWhiteSpace(_remoteConditionTextBox.Text)?
						null:
						new InteractiveBehaviorRemoteProperties
						{
							ConditionExpr = _remoteConditionTextBox.Text,
						},
				};
			}
			set
			{
				ExecuteScriptBehavior typedBehavior = value as ExecuteScriptBehavior;
				if (typedBehavior == null)
				{
					throw new ArgumentException("value must be of type ExecuteScriptBehavior");
				}
				
				// Assigning Text raises TextChanged, so loading a behavior can raise Changed; a
				// change to Checked likewise refreshes the condition controls.
				_scriptTextBox.Text = UiUtil.TextForMultilineTextBox(typedBehavior.Script);
				_isRemoteCheckbox.Checked = typedBehavior.IsRemote;
				_remoteConditionTextBox.Text = typedBehavior.RemoteProperties?.ConditionExpr;
				OriginalScriptText = typedBehavior.Script;
				// Captured after the assignment so it holds the box's own form of the text, which
				// is what the getter compares against.
				OriginalUIScriptText = _scriptTextBox.Text;
			}
		}

		protected virtual void OnChanged(EventArgs e)
		{
			if (this.Changed!=null)
			{
				this.Changed(this, e);
			}
		}
		public event EventHandler Changed;

		#endregion

		#region Private Properties

		private string OriginalScriptText { get; set; }
		private string OriginalUIScriptText { get; set; }
		#endregion

		#region IBehaviorControl Members

		Type IBehaviorControl.GetType()
		{
			return this.GetType();
		}

		#endregion
	}
}
