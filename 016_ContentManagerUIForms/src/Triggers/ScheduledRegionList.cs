/*
 * Fills a combo box with the scheduled contents (regions) of a template and reports selection
 * changes. The template is either fixed or taken from a ScheduledTemplateList's current selection;
 * in that case each template change rebuilds the list, and the combo box is enabled only while
 * that selection is the source item itself. A rebuild buffers the combo box's own index events and
 * then raises one SelectedRegionChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using ContentManager.DataModel;

namespace ContentManager.UI.Forms.Triggers
{
	public class ScheduledRegionList
	{
		private readonly ScheduledTemplateList _sourceTemplateList;
		private readonly ScheduledContent _sourceTemplate;
		private readonly ComboBox _comboBox;
		private Bufferer _bufferer;

		public ScheduledRegionList(
			ScheduledTemplateList sourceTemplateList,
			ComboBox comboBox)
			: this(sourceTemplateList, null, comboBox)
		{
		}

		public ScheduledRegionList(
			ScheduledContent sourceTemplate,
			ComboBox comboBox)
			: this(null, sourceTemplate, comboBox)
		{
		}

		private ScheduledRegionList(
			ScheduledTemplateList sourceTemplateList,
			ScheduledContent sourceTemplate,
			ComboBox comboBox)
		{
			// Exactly one of the two sources must be given; each public constructor passes null
			// for the other.
			if ((sourceTemplateList != null) && (sourceTemplate != null))
			{
				throw new ArgumentException("Template list and fixed template cannot both be non-null.");
			}

			if ((sourceTemplateList == null) && (sourceTemplate == null))
			{
				throw new ArgumentException("Template list and fixed template cannot both be null.");
			}

			if (comboBox == null)
			{
				throw new ArgumentNullException("comboBox");
			}

			_sourceTemplateList = sourceTemplateList;
			if (_sourceTemplateList != null)
			{
				_sourceTemplateList.SelectedItemChanged+=this.SourceTemplateList_SelectedItemChanged;
			}

			_sourceTemplate = sourceTemplate;
			_comboBox = comboBox;

			_comboBox.SelectedIndexChanged+=this.ComboBox_SelectedIndexChanged;

			this.UpdateComboBoxItems();
		}

		/// <summary>
		/// While a Bufferer exists, ComboBox_SelectedIndexChanged only records the change instead
		/// of raising SelectedRegionChanged.
		/// </summary>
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

		public bool CanSelect
		{
			get
			{
				return _comboBox.Enabled;
			}
		}

		public bool HasSelection
		{
			get
			{
				return _comboBox.SelectedIndex >= 0;
			}
		}

		public ScheduledFormatTemplateRegion SelectedRegion
		{
			get
			{
				return (ScheduledFormatTemplateRegion)_comboBox.SelectedItem;
			}
		}

		public Guid SelectedId
		{
			get
			{
				object selectedId = _comboBox.SelectedValue;
                // SelectedValue is read through the ContentUniqueId value member, so it is that
                // item's id when an item is selected and null otherwise, which maps to Guid.Empty.
                return selectedId is null ? Guid.Empty : (Guid)selectedId;
			}
		}

		public void SelectRegion(Guid regionId)
		{
			// Guid.Empty means no region and leaves the current selection untouched rather than
			// clearing it.
			if (Guid.Empty != regionId)
			{
				_comboBox.SelectedValue = regionId;
			}
		}

		private void SourceTemplateList_SelectedItemChanged(object sender, EventArgs e)
		{
			this.UpdateComboBoxItems();
		}

		private bool IsSelectedTemplateSameAsSourceTemplate =>
			(_sourceTemplateList == null) ||
				(_sourceTemplateList.IsSelectedItemSameAsSource);

		private ScheduledContent SourceTemplate =>
			(_sourceTemplateList == null) ?
			_sourceTemplate :
			_sourceTemplateList.SelectedItem;

		private void UpdateComboBoxItems()
		{
			this.BeginBuffering();

			IList<ScheduledContent> scheduledRegionList;
			bool selectedTemplateIsSource;
			if (this.IsSelectedTemplateSameAsSourceTemplate)
			{
				// If the template has no ScheduledContents the list is null, and binding null
				// leaves the combo box empty.
				scheduledRegionList = this.SourceTemplate.ScheduledContents?.ToList();
				selectedTemplateIsSource = true;
			}
			else
			{
				// Another template is selected: show no regions and disable the box below, so
				// CanSelect is false and callers treat the choice as unavailable.
				scheduledRegionList = new List<ScheduledContent>();
				selectedTemplateIsSource = false;
			}

			_comboBox.BeginUpdate();
			_comboBox.ValueMember = nameof(ScheduledContent.ContentUniqueId);
			_comboBox.DisplayMember = nameof(ScheduledContent.Name);
			_comboBox.DataSource = scheduledRegionList;
			_comboBox.EndUpdate();

			_comboBox.Enabled = selectedTemplateIsSource;

			this.EndBuffering();
			// Raised every time, whether or not the combo box reported an index change during the
			// rebuild, so listeners always re-read the selection.
			this.HandleSelectedRegionChanged();
		}

		private void ComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.IsBuffering)
			{
				_bufferer.Set();
			}
			else
			{
				this.HandleSelectedRegionChanged();
			}
		}

		private void HandleSelectedRegionChanged()
		{
			this.OnSelectedRegionChanged(EventArgs.Empty);
		}

		public event EventHandler SelectedRegionChanged;

		protected virtual void OnSelectedRegionChanged(EventArgs e)
		{
			if (this.SelectedRegionChanged!=null)
			{
				this.SelectedRegionChanged(this, e);
			}
		}
	}
}
