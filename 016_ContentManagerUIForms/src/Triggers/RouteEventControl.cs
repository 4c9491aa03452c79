/*
 * Event editor for route triggers, which carry no settings: it always reports valid and always
 * produces a new RouteTriggerEvent.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using ContentManager.DataModel;

namespace ContentManager.UI.Forms.Triggers
{
	internal partial class RouteEventControl : UserControl, IEventControl
	{
		public RouteEventControl()
		{
			this.InitializeComponent();
		}

		#region IEventControl Members

		public bool IsValid
		{
			get
			{
				return true;
			}
		}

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
				return new RouteTriggerEvent();
			}
			// Only the type is checked and nothing from the incoming event is kept, because the
			// getter builds a fresh event each time.
			set
			{
				if (!(value is RouteTriggerEvent))
				{
					throw new ArgumentException("value must be of type RouteTriggerEvent");
				}
			}
		}

		public TriggerEvent CreateDefaultEvent()
		{
			return new RouteTriggerEvent();
		}

		#endregion
	}
}
