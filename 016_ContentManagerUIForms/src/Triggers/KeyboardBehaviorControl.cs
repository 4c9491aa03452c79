using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.Shared.Triggers;

namespace ContentManager.UI.Forms.Triggers
{
	/// <summary>
	/// Edits a <see cref="KeyboardEventBehavior"/>: either custom keys to send, or a Shift, Ctrl or
	/// Alt key to toggle.
	/// </summary>
	internal class KeyboardBehaviorControl : UserControl, IBehaviorControl
	{
		/// <summary>
		/// Item order matches <see cref="KeyboardEventBehavior.KeyType"/>, so the selected index is
		/// the key type.
		/// </summary>
		private static readonly string[] KeyTypeCaptions = { "Send keys", "Toggle Shift", "Toggle Ctrl", "Toggle Alt" };

		private IContainer components;
		private Label _keyTypeLabel;
		private ComboBox _keyTypeComboBox;
		private Label _eventKeyLabel;
		private TextBox _eventKeyTextBox;

		public KeyboardBehaviorControl()
		{
			InitializeComponent();
			_keyTypeComboBox.Items.AddRange(KeyTypeCaptions);
			_keyTypeComboBox.SelectedIndex = (int)KeyboardEventBehavior.KeyType.CUSTOM;
			_keyTypeComboBox.SelectedIndexChanged += KeyTypeComboBox_SelectedIndexChanged;
			_eventKeyTextBox.TextChanged += EventKeyTextBox_TextChanged;
			CheckEventKeyControls();
		}

		private KeyboardEventBehavior.KeyType SelectedKeyType
		{
			get => (KeyboardEventBehavior.KeyType)Math.Max(0, _keyTypeComboBox.SelectedIndex);
			set => _keyTypeComboBox.SelectedIndex = (int)value;
		}

		/// <summary>
		/// The keys box is used only for custom keys.
		/// </summary>
		private void CheckEventKeyControls()
		{
			_eventKeyLabel.Enabled = _eventKeyTextBox.Enabled = SelectedKeyType == KeyboardEventBehavior.KeyType.CUSTOM;
		}

		private void KeyTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			CheckEventKeyControls();
			OnChanged(EventArgs.Empty);
		}

		private void EventKeyTextBox_TextChanged(object sender, EventArgs e)
		{
			OnChanged(EventArgs.Empty);
		}

		#region IBehaviorControl Members

		/// <summary>
		/// Custom keys need some keys to send; a toggled key is always valid.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsValid => SelectedKeyType != KeyboardEventBehavior.KeyType.CUSTOM || !string.IsNullOrEmpty(_eventKeyTextBox.Text);

		public event EventHandler Changed;

		protected virtual void OnChanged(EventArgs e)
		{
			Changed?.Invoke(this, e);
		}

		public InteractiveClickBehavior CreateDefaultBehavior()
		{
			return new KeyboardEventBehavior();
		}

		/// <summary>
		/// Reading builds a new behavior; the keys are written only for custom keys.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public InteractiveClickBehavior Behavior
		{
			get
			{
				var keyType = SelectedKeyType;
				return new KeyboardEventBehavior
				{
					TypeOfKey = keyType,
					EventKey = keyType == KeyboardEventBehavior.KeyType.CUSTOM ? _eventKeyTextBox.Text : string.Empty,
				};
			}
			set
			{
				if (value is not KeyboardEventBehavior typedBehavior)
				{
					throw new ArgumentException("value must be of type KeyboardEventBehavior");
				}
				_eventKeyTextBox.Text = typedBehavior.EventKey ?? string.Empty;
				SelectedKeyType = typedBehavior.TypeOfKey;
			}
		}

		Type IBehaviorControl.GetType()
		{
			return GetType();
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			_keyTypeLabel = new Label();
			_keyTypeComboBox = new ComboBox();
			_eventKeyLabel = new Label();
			_eventKeyTextBox = new TextBox();
			SuspendLayout();
			// 
			// _keyTypeLabel
			// 
			_keyTypeLabel.AutoSize = true;
			_keyTypeLabel.Location = new Point(0, 3);
			_keyTypeLabel.Name = "_keyTypeLabel";
			_keyTypeLabel.TabIndex = 0;
			_keyTypeLabel.Text = "&Action:";
			// 
			// _keyTypeComboBox
			// 
			_keyTypeComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			_keyTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			_keyTypeComboBox.Location = new Point(80, 0);
			_keyTypeComboBox.Name = "_keyTypeComboBox";
			_keyTypeComboBox.Size = new Size(200, 21);
			_keyTypeComboBox.TabIndex = 1;
			// 
			// _eventKeyLabel
			// 
			_eventKeyLabel.AutoSize = true;
			_eventKeyLabel.Location = new Point(0, 30);
			_eventKeyLabel.Name = "_eventKeyLabel";
			_eventKeyLabel.TabIndex = 2;
			_eventKeyLabel.Text = "&Keys:";
			// 
			// _eventKeyTextBox
			// 
			_eventKeyTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			_eventKeyTextBox.Location = new Point(80, 27);
			_eventKeyTextBox.Name = "_eventKeyTextBox";
			_eventKeyTextBox.Size = new Size(200, 20);
			_eventKeyTextBox.TabIndex = 3;
			// 
			// KeyboardBehaviorControl
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(_eventKeyTextBox);
			Controls.Add(_eventKeyLabel);
			Controls.Add(_keyTypeComboBox);
			Controls.Add(_keyTypeLabel);
			Name = "KeyboardBehaviorControl";
			Size = new Size(280, 50);
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
