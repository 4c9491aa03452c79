/*
 * Edits a restart click behavior that names one region of a fixed scheduled item. The constructor
 * wraps the region combo box in a ScheduledRegionList built from that item and forwards its
 * SelectedRegionChanged as Changed. The Behavior property converts between the selected region's
 * Guid and the behavior's Region string.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using ContentManager.DataModel;
using ContentManager.UI.Shared.Triggers;

namespace ContentManager.UI.Forms.Triggers
{
	internal partial class RestartBehaviorControl : UserControl, IBehaviorControl
	{
		private readonly ScheduledContent _sourceScheduledItem;
		private readonly ScheduledRegionList _targetScheduledRegions;

		// Only for designers.
		private RestartBehaviorControl()
		{
			this.InitializeComponent();
		}

		public RestartBehaviorControl(ScheduledContent sourceScheduledItem)
		{
			this.InitializeComponent();

			_sourceScheduledItem=sourceScheduledItem;
			// Passing the item itself, not a template list, fixes the listed regions to that
			// item's scheduled contents. The list raises its first SelectedRegionChanged inside
			// its own constructor, before the handler below is attached.
			_targetScheduledRegions=new ScheduledRegionList(this.SourceScheduledItem, _targetRegionComboBox);
			_targetScheduledRegions.SelectedRegionChanged+=this.TargetScheduledRegions_SelectedRegionChanged;
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ScheduledContent SourceScheduledItem
		{
			get
			{
				return _sourceScheduledItem;
			}
		}

		private void TargetScheduledRegions_SelectedRegionChanged(object sender, EventArgs e)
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
				// The null check covers the designer-only constructor, which never creates the
				// region list.
				return
					(!(_targetScheduledRegions == null) &&
					_targetScheduledRegions.CanSelect &&
					_targetScheduledRegions.HasSelection);
			}
		}

		protected virtual void OnChanged(EventArgs e)
		{
			if (Changed!=null)
			{
				Changed(this, e);
			}
		}
		public event EventHandler Changed;

		public InteractiveClickBehavior CreateDefaultBehavior()
		{
			return new RestartClickBehavior();
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public InteractiveClickBehavior Behavior
		{
			get
			{
				// With no usable selection the behavior carries no region, the same as
				// CreateDefaultBehavior.
				if (!_targetScheduledRegions.CanSelect || !_targetScheduledRegions.HasSelection)
				{
					return new RestartClickBehavior();
				}

				return new RestartClickBehavior(_targetScheduledRegions.SelectedId.ToString());
			}
			set
			{
				RestartClickBehavior typedBehavior=value as RestartClickBehavior;
				if (typedBehavior==null)
				{
					throw new ArgumentException("value must be of type RestartClickBehavior");
				}
				// A null or empty Region maps to Guid.Empty, which SelectRegion ignores, so the
				// current selection stays. Any other text must parse as a Guid or the Guid
				// constructor throws.
				_targetScheduledRegions.SelectRegion(string.IsNullOrEmpty(typedBehavior.Region)? Guid.Empty: new Guid(typedBehavior.Region));
			}
		}

		#endregion

		#region IBehaviorControl Members

		Type IBehaviorControl.GetType()
		{
			return this.GetType();
		}

		#endregion
	}
}
