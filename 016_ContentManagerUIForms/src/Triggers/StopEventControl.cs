/*
 * Event editor for stop triggers whose only setting, the invoke condition, is picked from a
 * two-entry combo box. SelectedInvokeCondition maps the entry order set up here to enum values,
 * and each index change raises Changed.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using ContentManager.DataModel;

namespace ContentManager.UI.Forms.Triggers
{
	internal partial class StopEventControl : UserControl, IEventControl
	{
		public StopEventControl()
		{
			this.InitializeComponent();
			this.InitializeInvokeConditionComboBox();
		}

		private void InitializeInvokeConditionComboBox()
		{
			_invokeConditionComboBox.BeginUpdate();
			_invokeConditionComboBox.Items.Clear();
			_invokeConditionComboBox.Items.Add("Execute only if content plays for its total duration");
			_invokeConditionComboBox.Items.Add("Execute whenever content stops, even if it didn't play for its total duration");
			// During construction this fires the index handler, but nothing has subscribed to
			// Changed yet.
			_invokeConditionComboBox.SelectedIndex = 0;
			_invokeConditionComboBox.EndUpdate();
		}

		private StopTriggerInvokeCondition SelectedInvokeCondition
		{
			get
			{
				// Index 0 means DurationComplete; any other index, including -1 with nothing
				// selected, means Always.
				return (_invokeConditionComboBox.SelectedIndex == 0) ?
					StopTriggerInvokeCondition.DurationComplete :
					StopTriggerInvokeCondition.Always;
			}
			set
			{
				// Every value other than DurationComplete selects index 1, so the two entries must
				// stay in this order.
				_invokeConditionComboBox.SelectedIndex = (value == StopTriggerInvokeCondition.DurationComplete) ? 0 : 1;
			}
		}

		#region IEventControl Members

		public bool IsValid => true;

		public event EventHandler Changed;

		protected virtual void OnChanged(EventArgs e)
		{
			if (Changed!=null)
			{
				Changed(this, e);
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TriggerEvent Event
		{
			get
			{
				return new StopTriggerEvent
				{
					InvokeCondition = this.SelectedInvokeCondition,
				};
			}
			set
			{
				StopTriggerEvent typedState = value as StopTriggerEvent;
				if (typedState == null)
				{
					throw new ArgumentException("value must be of type StopTriggerEvent");
				}

				// Setting the index raises Changed through the designer-wired handler when the
				// index actually changes.
				this.SelectedInvokeCondition = typedState.InvokeCondition;
			}
		}

		public TriggerEvent CreateDefaultEvent()
		{
			return new StopTriggerEvent();
		}

		#endregion

		private void _invokeConditionComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.OnChanged(e);
		}
	}
}
