/*
 * Code-behind for a WPF user control that edits a recurrence. It makes a RecurrenceViewModel its
 * DataContext and listens to that model's PropertyChanged to move keyboard focus to the input
 * matching the chosen option, such as the end date picker when the range switches to an end date.
 */
using System.Windows;
using System.Windows.Controls;
using ZalvaTro.PlayerManagerLink;

namespace ZalvaTro.WpfBridge.Controls
{
    public partial class RecurrenceControlWpf : UserControl
    {
        RecurrenceViewModel _viewModel;
        /// <summary>
        /// Placeholder model used whenever null is assigned, so the control always has a model to
        /// bind to and subscribe to.
        /// </summary>
        readonly RecurrenceViewModel _nullViewModel = new RecurrenceViewModel();

        public RecurrenceControlWpf()
        {
            InitializeComponent();

            ViewModel = _nullViewModel;
        }
        
        public RecurrenceViewModel ViewModel
        {
            get { return _viewModel; }
            // Unsubscribes from the old model before subscribing to the new one, so only the
            // current model drives focus. Assigning the model that is already set does nothing.
            set
            {
                if (value == null) { value = _nullViewModel; }
                if (_viewModel != value)
                {
                    if (_viewModel != null)
                    {
                        _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
                    }
                    
                    _viewModel = value; 
                    
                    DataContext = _viewModel;
                    
                    if (_viewModel != null)
                    {
                        _viewModel.PropertyChanged += ViewModel_PropertyChanged;
                    }
                }
            }
        }        

        /// <summary>
        /// Only RangeKind and PatternKind changes are acted on, and focus moves only once the
        /// control is loaded. Other range kinds, non-monthly patterns and a change of
        /// MonthlyPatternKind alone leave focus where it is.
        /// </summary>
        void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                case "RangeKind":
                    switch(_viewModel.RangeKind)
                    {
                        case RecurrenceRangeKind.OccurrenceCount:
                            if (IsLoaded) { _occurrenceCountUpDown.Focus(); }
                            break;
                        case RecurrenceRangeKind.EndDate:
                            if (IsLoaded) { _endDatePicker.Focus(); }
                            break;
                    }
                break;
                case "PatternKind":
                    if(_viewModel.PatternKind == RecurrencePatternKind.Monthly) 
                    {
                        switch(_viewModel.MonthlyPatternKind)
                        {
                            case RecurrencePatternMonthlyKind.SpecificDay:
                                if (IsLoaded) { _monthlyPatternDayOfMonthUpDown.Focus(); }
                                break;
                            case RecurrencePatternMonthlyKind.SpecificWeek:
                                if (IsLoaded) { _monthlyPatternWeekOfMonthComboBox.Focus(); }
                                break;
                        }
                    }
                break;
            }
        }
    }
}
