/*
 * Binds an editable combo box to a fixed list of three synchronization types and exposes the
 * choice as a string. The constructor sets the list as data source and forwards every text change
 * as ValueChanged. SyncTypeExpr reads the selected item, or else the item whose text matches the
 * typed text. It returns that item's enum name, null for None or blank text, or the raw typed text
 * when nothing matches; its setter maps a string back the same way.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ZalvaTro.Download.Sync;
using Signage.Playlists;

namespace ContentManager.UI
{
	internal class SyncTypeControlAdapter
	{
		public SyncTypeControlAdapter(ComboBox comboBox)
		{
			if (comboBox == null)
				throw new ArgumentNullException("comboBox");

			_comboBox = comboBox;
			_comboBox.DisplayMember = "Text";
			_comboBox.DropDownStyle = ComboBoxStyle.DropDown;
			_comboBox.FormattingEnabled = true;
			_comboBox.ValueMember = "Value";

			_comboBox.DataSource = _syncTypeItems;

			_comboBox.TextChanged += new EventHandler(SynchronizationComboBox_TextChanged);
		}

		#region Events

		private void SynchronizationComboBox_TextChanged(object sender, EventArgs e)
		{
			OnValueChanged(EventArgs.Empty);
		}

		#endregion

		#region Public Events

		public event EventHandler ValueChanged;
		protected virtual void OnValueChanged(EventArgs e)
		{
			EventHandler ev = ValueChanged;
			if (ev != null)
				ev(this, e);
		}

		#endregion

		public void SetSelectedSyncType(SyncType value)
		{
			_comboBox.SelectedItem = _syncTypeItems.FirstOrDefault(sti => sti.Value == value);
		}

		#region Public Properties

		public string SyncTypeExpr
		{
			get
			{
				// Example: typed "leader" matches the Leader item case-insensitively and returns
				// "Leader"; typed "abc" matches nothing and is returned unchanged.
				var syncType = _comboBox.SelectedItem as SyncTypeItem ?? _syncTypeItems.FirstOrDefault(sti => sti.Text.Equals(_comboBox.Text, StringComparison.InvariantCultureIgnoreCase));
				if (syncType == null) {
					if (!string.IsNullOrEmpty(_comboBox.Text))
						return _comboBox.Text;
					else
						return null;
				}
				else
				{
					if (syncType.Value != SyncType.None)
						return syncType.Value.ToString();
					else
						return null;
				}
			}
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					SetSelectedSyncType(SyncType.None);
					return;
				}

				SyncType syncType;
				if (PlaylistPlayer.TryParseSyncType(value, out syncType))
				{
					SetSelectedSyncType(syncType);
					return;
				}

				// The selection is cleared first so the getter falls back to Text and returns the
				// unparsed string as it was given.
				_comboBox.SelectedItem = null;
				_comboBox.Text = value;
			}
		}

		#endregion

		#region SyncTypeItem

		private class SyncTypeItem
		{
			public SyncTypeItem(string text, SyncType value)
			{
				Text = text;
				Value = value;
			}

			public string Text { get; private set; }
			public SyncType Value { get; private set; }

			#region Overrides

			/// <summary>
			/// Equality and hash use Value only, so two items with the same SyncType count as the
			/// same item whatever their Text.
			/// </summary>
			public override bool Equals(object obj)
			{
				var other = obj as SyncTypeItem;
				return other != null && this.Value == other.Value;
			}

			public override string ToString()
			{
				return this.Text;
			}

			public override int GetHashCode()
			{
				return Value.GetHashCode();
			}

			#endregion
		}

		#endregion

		#region Data Members

		/// <summary>
		/// Field initializers run before the constructor body, so this array already exists when
		/// the constructor binds it as DataSource.
		/// </summary>
		private readonly SyncTypeItem[] _syncTypeItems =  
			new[] { new SyncTypeItem("None", SyncType.None), 
								new SyncTypeItem("Leader", SyncType.Leader), 
								new SyncTypeItem("Follower", SyncType.Follower) };
		private readonly ComboBox _comboBox;

		#endregion
	}
}
