using CommunityToolkit.Mvvm.Input;

namespace ContentManager.UI.ViewModels.PropertyPanel
{
	/// <summary>
	/// Drives two three-way button groups, one for the horizontal and one for the vertical axis,
	/// against an AlignmentAggregator. Each command selects its own button and clears the other two
	/// on its axis at once, then sets the matching aggregator property, whose setter signals a
	/// model change. UpdateView reads all six aggregator getters back into the Selected flags. On
	/// an axis where the selection is mixed, every getter is false, so all three buttons show
	/// unselected.
	/// </summary>
	public class AlignmentViewModel : BasePropertyViewModel
	{
        private bool _leftAlignSelected;
        private bool _centerAlignSelected;
        private bool _rightAlignSelected;
        private bool _topAlignSelected;
        private bool _middleAlignSelected;
        private bool _bottomAlignSelected;
        public AlignmentViewModel()
		{
            LeftAlignCommand = new RelayCommand(LeftAlign);
            CenterAlignCommand= new RelayCommand(CenterAlign);
            RightAlignCommand= new RelayCommand(RightAlign);
            TopAlignCommand= new RelayCommand(TopAlign);
            MiddleAlignCommand= new RelayCommand(MiddleAlign);
            BottomAlignCommand= new RelayCommand(BottomAlign);
		}
		protected override IPropertyAggregator CreateNewAggregator()
		{
			// The default aggregator is TopLeft with both axes agreed.
			return new AlignmentAggregator();
		}

        public IRelayCommand LeftAlignCommand { get; }
        private void LeftAlign()
        {
            // The local flags are set before the aggregator, so the buttons react even when no
            // AlignmentAggregator is attached.
            LeftAlignSelected = true;
            CenterAlignSelected = false;
            RightAlignSelected = false;
            AlignmentAggregator agg = PropertyAggregator as AlignmentAggregator;
            if (agg != null)
            {
                // The setter ignores the call if Left is already in force, so there is no
                // model-change signal on a repeat click.
                agg.LeftAlign = true;
            }
        }
        public bool LeftAlignSelected
        {
            get => _leftAlignSelected;
            set => SetProperty(ref _leftAlignSelected, value);
        }


        public IRelayCommand CenterAlignCommand { get; }
        private void CenterAlign()
        {
            // Only the horizontal group is touched; the vertical selection is left as it was.
            LeftAlignSelected = false;
            CenterAlignSelected = true;
            RightAlignSelected = false;
            AlignmentAggregator agg = PropertyAggregator as AlignmentAggregator;
            if (agg != null)
            {
                agg.CenterAlign = true;
            }
        }
        public bool CenterAlignSelected
        {
            get => _centerAlignSelected;
            set => SetProperty(ref _centerAlignSelected, value);
        }

        public IRelayCommand RightAlignCommand { get; }
        private void RightAlign()
        {
            // Right is chosen, so the other two horizontal flags are cleared.
            LeftAlignSelected = false;
            CenterAlignSelected = false;
            RightAlignSelected = true;
            AlignmentAggregator agg = PropertyAggregator as AlignmentAggregator;
            if (agg != null)
            {
                agg.RightAlign = true;
            }
        }
        public bool RightAlignSelected
        {
            get => _rightAlignSelected;
            set => SetProperty(ref _rightAlignSelected, value);
        }

        public IRelayCommand TopAlignCommand { get; }
        private void TopAlign()
        {
            // The vertical group mirrors the horizontal one: this button on, the other two
            // vertical flags off.
            TopAlignSelected = true;
            MiddleAlignSelected = false;
            BottomAlignSelected = false;
            AlignmentAggregator agg = PropertyAggregator as AlignmentAggregator;
            if (agg != null)
            {
                // Updates only the vertical part of the aggregator; the horizontal agreement is
                // unchanged.
                agg.TopAlign = true;
            }
        }
        public bool TopAlignSelected
        {
            get => _topAlignSelected;
            set => SetProperty(ref _topAlignSelected, value);
        }

        public IRelayCommand MiddleAlignCommand { get; }
        private void MiddleAlign()
        {
            // Middle is chosen, so Top and Bottom are cleared in the view.
            TopAlignSelected = false;
            MiddleAlignSelected = true;
            BottomAlignSelected = false;
            AlignmentAggregator agg = PropertyAggregator as AlignmentAggregator;
            if (agg != null)
            {
                agg.MiddleAlign = true;
            }
        }
        public bool MiddleAlignSelected
        {
            get => _middleAlignSelected;
            set => SetProperty(ref _middleAlignSelected, value);
        }

        public IRelayCommand BottomAlignCommand { get; }
        private void BottomAlign()
        {
            // Bottom is chosen, so Top and Middle are cleared in the view.
            TopAlignSelected = false;
            MiddleAlignSelected = false;
            BottomAlignSelected = true;
            AlignmentAggregator agg = PropertyAggregator as AlignmentAggregator;
            if (agg != null)
            {
                agg.BottomAlign = true;
            }
        }
        public bool BottomAlignSelected
        {
            get => _bottomAlignSelected;
            set => SetProperty(ref _bottomAlignSelected, value);
        }

        protected override void UpdateView()
		{
			// Without an AlignmentAggregator the Selected flags keep whatever values the commands
			// last set.
			var aggregator = PropertyAggregator as AlignmentAggregator;
			if (aggregator != null)
			{
				// Each getter is true only if its axis is agreed and matches, so at most one flag
				// per group ends up true.
				UpdateHorizontal(aggregator.LeftAlign, aggregator.CenterAlign, aggregator.RightAlign);
				UpdateVertical(aggregator.TopAlign, aggregator.MiddleAlign, aggregator.BottomAlign);
			}
			base.UpdateView();
		}

        private void UpdateHorizontal(bool left, bool center, bool right)
        {
            LeftAlignSelected = left;
            CenterAlignSelected = center;
            RightAlignSelected = right;
        }

        private void UpdateVertical(bool top, bool middle, bool bottom)
        {
            TopAlignSelected = top;
            MiddleAlignSelected = middle;
            BottomAlignSelected = bottom;    
        }
    }
}
