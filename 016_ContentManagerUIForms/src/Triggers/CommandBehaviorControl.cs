/*
 * Edits a PlayerCommandBehavior for an interactive click through a command drop-down, a multicast
 * checkbox, a remote-condition box and a parameter grid. The Behavior setter loads a behavior into
 * these controls, and the getter builds a new behavior from them. Edits to the command or the
 * checkbox raise Changed. The remote-condition controls are enabled only while the checkbox is
 * ticked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using ContentManager.UI.Forms.Controls;
using ContentManager.UI.Shared.Triggers;
using ContentManager.DataModel;

// ReSharper disable LocalizableElement

namespace ContentManager.UI.Forms.Triggers
{
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Designer generated code")]
	internal partial class CommandBehaviorControl : UserControl, IBehaviorControl
	{
		/// <summary>
		/// Wraps the designer's combo box and supplies the selected command's type and name.
		/// </summary>
		private readonly PlayerCommandComboBox _commandNameComboBoxData;

		public CommandBehaviorControl()
		{
			this.InitializeComponent();
			// CanSelectNone is false, so the list has no empty entry and IsValid depends only on
			// whether anything is selected.
			_commandNameComboBoxData = new PlayerCommandComboBox(_commandNameComboBox)
			{
				CanSelectNone = false, //Only choose the command we want...no 'none'.
			};
			_isRemoteCheckbox.CheckedChanged += this._commandIsRemoteCheckbox_CheckedChanged;
			_commandNameComboBox.SelectedIndexChanged += this._commandNameComboBox_SelectedIndexChanged;
			// Runs once here so the remote-condition controls start out matching the checkbox's
			// initial state.
			this.CheckRemoteConditionControls();
		}

		private void _commandNameComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.OnChanged(EventArgs.Empty);
		}

		private void _commandIsRemoteCheckbox_CheckedChanged(object sender, EventArgs e)
		{
			this.OnChanged(EventArgs.Empty);
			this.CheckRemoteConditionControls();
		}

		private void CheckRemoteConditionControls()
		{
			_remoteConditionLabel.Enabled = _remoteConditionTextBox.Enabled = _isRemoteCheckbox.Checked;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "NO")]
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsValid { get { return _commandNameComboBox.SelectedIndex >= 0; } }

		public event System.EventHandler Changed;

		protected virtual void OnChanged(System.EventArgs e)
		{
			Changed?.Invoke(this, e);
		}

		public InteractiveClickBehavior CreateDefaultBehavior()
		{
			return new PlayerCommandBehavior();
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public InteractiveClickBehavior Behavior
		{
			get
			{
				// The values are read here, and read again after the parameter grid is
				// rewritten below.
				var nameValues = _parametersControl.NameValues;
				var commandType = _commandNameComboBoxData.SelectedCommandType;
				// With a command selected, the grid keeps only that command's Explicit suggested
				// attributes, and the trimmed grid is written back to the control. For example,
				// Explicit a (default 1) and b (default 2) with a grid of a=5 and c=9 gives a=5
				// and b=2, and c is dropped.
				if (commandType != null)
				{
					var originalValues = nameValues;
					IList<SuggestedAttribute> attrs = commandType.SuggestedAttributes;
					// Keys are matched with Event.Comparer, the same comparer used for every key
					// in the rebuilt grid.
					var processedAttrs = new Dictionary<string, string>(Event.Comparer);
					if (attrs != null)
					{
						foreach (var attr in attrs)
						{
							if (attr.Kind == SuggestedAttributeKind.Explicit)
							{
								string value;
								if (!originalValues.TryGetValue(attr.Name, out value))
									value = attr.Value;

								processedAttrs[attr.Name] = value;
							}
						}
					}
					_parametersControl.NameValues = processedAttrs;
					nameValues = _parametersControl.NameValues;
				}

				return new PlayerCommandBehavior
				{
					Arguments = nameValues.Any() ? new QueryContainer{ Pairs = nameValues } : null,
					CommandClassName = _commandNameComboBoxData.SelectedCommandName,
					IsRemote = _isRemoteCheckbox.Checked,
					RemoteProperties = string.IsNullOrWhiteSpace(_remoteConditionTextBox.Text) ? null! : new InteractiveBehaviorRemoteProperties { ConditionExpr = _remoteConditionTextBox.Text },
				};
			}
			set
			{
				// Any other type, including null, throws ArgumentException.
				if (value is not PlayerCommandBehavior cbcv)
					throw new ArgumentException($"{nameof(value)} must be of type {nameof(PlayerCommandBehavior)}");
				
				_parametersControl.NameValues = value.Arguments?.Pairs;
				_commandNameComboBoxData.SelectedCommandName = cbcv.CommandClassName;
				// Changing Checked raises CheckedChanged, which also raises Changed and refreshes
				// the remote-condition controls.
				_isRemoteCheckbox.Checked = cbcv.IsRemote;
				_remoteConditionTextBox.Text = cbcv.RemoteProperties?.ConditionExpr;
			}
		}
	}
}
