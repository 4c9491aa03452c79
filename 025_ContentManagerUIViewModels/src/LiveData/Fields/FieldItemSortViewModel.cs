/*
 * Sort entry for a live-data list: the inherited field item plus a sort direction that defaults to
 * ascending.
 */
using ContentManager.UI.Shared.ComponentModel;

namespace ContentManager.UI.ViewModels.LiveData.Fields
{
    public class FieldItemSortViewModel : FieldItemViewModel
    {
        private bool _isAscending = true;

        public FieldItemSortViewModel(LayoutSettings settings) : base(settings)
        {
        }

        public bool IsAscending
        {
            get { return _isAscending; }
            set { Set(ref _isAscending, value); }
        }
    }
}
