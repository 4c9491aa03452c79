/*
 * Lists the scheduled items of the source item's containing playlist in a combo box, plus a final
 * "<Restart>" entry, and raises SelectedItemChanged when the choice changes. Each entry pairs an
 * item with its display name and exposes the item's UniqueId as the combo box value, or Guid.Empty
 * for "<Restart>". The initial fill buffers the combo box's index events and then raises one
 * SelectedItemChanged. ScheduledRegionList listens to that event to rebuild its regions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using ContentManager.DataModel;

namespace ContentManager.UI.Forms.Triggers
{
	public class ScheduledTemplateList
	{
		/// <summary>
		/// Binding row: UniqueId is the combo box value and Name its text. ScheduledItem is null
		/// only for the "&lt;Restart&gt;" entry.
		/// </summary>
		private class TemplateComboBoxItem
		{
			private readonly string _name;
			private readonly ScheduledContent _scheduledItem;

			public TemplateComboBoxItem(ScheduledContent scheduledItem, string name)
			{
				Playlist.AssertValidScheduledItemOrNull(scheduledItem);
				_scheduledItem = scheduledItem;
				_name = name;
			}

			public Guid UniqueId
			{
				get
				{
					if (_scheduledItem != null)
					{
						return _scheduledItem.UniqueId;
					}

					return Guid.Empty;
				}
			}

			public string Name
			{
				get
				{
					return _name;
				}
			}

			public ScheduledContent ScheduledItem
			{
				get
				{
					return _scheduledItem;
				}
			}
		}

		private readonly ScheduledContent _sourceItem;
		private readonly ComboBox _comboBox;

		private Bufferer _bufferer;

		public ScheduledTemplateList(
			ScheduledContent sourceItem,
			ComboBox comboBox)
		{
			if (sourceItem == null)
			{
				throw new ArgumentNullException("sourceItem");
			}

			if (comboBox==null)
			{
				throw new ArgumentNullException("comboBox");
			}

			_sourceItem=sourceItem;
			_comboBox=comboBox;

			_comboBox.SelectedIndexChanged+=this.ComboBox_SelectedIndexChanged;
			this.InitializeComboBox();
		}

		private void BeginBuffering()
		{
			if (_bufferer == null)
			{
				_bufferer = new Bufferer();
			}
		}

		private bool EndBuffering()
		{
			Bufferer bufferer = _bufferer;
			_bufferer = null;
			return (bufferer != null) && bufferer.DidSet;
		}

		private bool IsBuffering
		{
			get
			{
				return _bufferer != null;
			}
		}

		private void InitializeComboBox()
		{
			this.BeginBuffering();

			List<TemplateComboBoxItem> comboBoxItems = new List<TemplateComboBoxItem>();
			int comboBoxSelectedIndex = -1;

			// If the source has no Playlist parent, only "<Restart>" is listed.
			if (_sourceItem.Parent is Playlist containingPlaylist)
			{
				int scheduledItemIndex = 0;
				foreach (ScheduledContent scheduledItem in containingPlaylist.ScheduledItems)
				{
					// Reference comparison; the matching position becomes the initial selection.
					// For example, with three playlist items and the source second, index 1 is
					// selected out of four entries.
					if (scheduledItem == _sourceItem)
					{
						comboBoxSelectedIndex = scheduledItemIndex;
					}

					comboBoxItems.Add(new TemplateComboBoxItem(
						scheduledItem,
						ScheduledContent.GetDisplayName(containingPlaylist.ScheduledItems, scheduledItem)));

					scheduledItemIndex++;
				}
			}

			comboBoxItems.Add(new TemplateComboBoxItem(null, "<Restart>"));

			_comboBox.BeginUpdate();
			_comboBox.ValueMember = nameof(TemplateComboBoxItem.UniqueId);
			_comboBox.DisplayMember = nameof(TemplateComboBoxItem.Name);
			_comboBox.DataSource = comboBoxItems;
			// No match leaves -1, so the last entry, "<Restart>", is selected; with three playlist
			// items that is index 3.
			_comboBox.SelectedIndex = (comboBoxSelectedIndex < 0) ? (comboBoxItems.Count - 1) : comboBoxSelectedIndex;
			_comboBox.EndUpdate();

			this.EndBuffering();
			// Raised unconditionally, but it fires inside the constructor, before outside code can
			// subscribe, so listeners must read the initial state themselves.
			this.HandleSelectedItemChanged();
		}

		public bool HasSelection
		{
			get
			{
				return _comboBox.SelectedIndex >= 0;
			}
		}

		public ScheduledContent SelectedItem
		{
			get
			{
				TemplateComboBoxItem selectedItem = _comboBox.SelectedItem as TemplateComboBoxItem;
				return (selectedItem == null) ? null : selectedItem.ScheduledItem;
			}
		}

		public Guid SelectedId
		{
			get
			{
				object selectedId = _comboBox.SelectedValue;
                return selectedId is null ? Guid.Empty : (Guid)selectedId;
			}
		}

		public bool IsSelectedItemSameAsSource
		{
			get
			{
				// True only when an entry is selected and its Guid equals the source's UniqueId;
				// the "<Restart>" entry carries Guid.Empty.
				return this.HasSelection && (this.SelectedId == _sourceItem.UniqueId);
			}
		}

		/// <summary>
		/// Falls back in three steps: Guid.Empty selects the last entry ("&lt;Restart&gt;"), a Guid
		/// found among the bound entries selects that entry, and any other Guid selects the source
		/// item.
		/// </summary>
		public void SelectItem(Guid scheduledItemId)
		{
			if (Guid.Empty == scheduledItemId)
			{
				_comboBox.SelectedIndex = _comboBox.Items.Count - 1;
				return;
			}
			
			if (this.HasId(scheduledItemId))
			{
				_comboBox.SelectedValue = scheduledItemId;
				return;
			}

			_comboBox.SelectedValue = _sourceItem.UniqueId;
		}

		private bool HasId(Guid id)
		{
			// Searches the bound list rather than Items, and gives false when no list of entries
			// is bound.
			IEnumerable<TemplateComboBoxItem> scheduledItems = _comboBox.DataSource as IEnumerable<TemplateComboBoxItem>;
			return
				(scheduledItems != null) &&
				scheduledItems.Any((TemplateComboBoxItem comboBoxItem) => comboBoxItem.UniqueId == id);
		}

		private void ComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.IsBuffering)
			{
				_bufferer.Set();
			}
			else
			{
				this.HandleSelectedItemChanged();
			}
		}

		private void HandleSelectedItemChanged()
		{
			this.OnSelectedItemChanged(EventArgs.Empty);
		}

		public event EventHandler SelectedItemChanged;

		protected virtual void OnSelectedItemChanged(EventArgs e)
		{
			if (this.SelectedItemChanged!=null)
			{
				this.SelectedItemChanged(this, e);
			}
		}
	}
}
