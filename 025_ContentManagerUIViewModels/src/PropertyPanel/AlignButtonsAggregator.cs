using System;
using ContentManager.Util;

namespace ContentManager.UI.ViewModels.PropertyPanel
{
	public class AlignButtonsAggregator : BaseAggregator
	{
		/// <summary>
		/// whether several elements are selected
		/// </summary>
		public bool IsMultiple { get; private set; }
		/// <summary>
		/// the alignment buttons request an alignment of the selected elements
		/// (autolayout, referred to as alignbuttons in this file)
		/// </summary>
		/// <param name="isMultiple"></param>
		public AlignButtonsAggregator(bool isMultiple)
		{
			IsMultiple = isMultiple;
		}
		public override void Update(IPropertyAggregator newValue)
		{
			var alignButtonsAggregator = newValue as AlignButtonsAggregator;
			if (alignButtonsAggregator != null)
			{
				IsMultiple = alignButtonsAggregator.IsMultiple;
				// Takes over the new aggregator's subscribers so Align requests reach the current
				// selection.
				AlignmentRequested = alignButtonsAggregator.AlignmentRequested;
				ChangeView = true;
			}
		}
		public override void PartChanged()
		{
			// nothing needed here
		}
		/// <summary>
		/// Any second selection, of any aggregator type, marks the selection as multiple.
		/// </summary>
		public override void Aggregate(IPropertyAggregator combineObject)
		{
			IsMultiple = true;
			ChangeView = true;
		}

        public event EventHandler<FieldEventArgs<FieldAlignment>> AlignmentRequested;
		private void OnAlignmentRequested(FieldEventArgs<FieldAlignment> e)
		{
			var handler = this.AlignmentRequested;
			if (handler != null)
				handler(this, e);
		}
		public void Align(FieldAlignment alignment)
		{
			OnAlignmentRequested(FieldEventArgs.Create<FieldAlignment>(alignment));
		}
	}
}
