/*
 * Holds the export candidates behind a selection dialog, exposing their labels and returning the
 * items the user ticked. The two subclasses fix the item type for templates and contents; the
 * template one never shows workflow status.
 */
using ContentManager.DataModel;

namespace ContentManager.UI.Saving
{
    public class ExportCandidatesViewModel<T> : IListSelector where T : ILevel
    {
        private readonly List<ExportCandidate<T>> _items = new();

        public ExportCandidatesViewModel(IEnumerable<T>? items, bool showStatusForWorkingCopyItems)
        {
            _items.Clear();
            if (items is not null)
            {
                // Sorted by label, so an index position means the same item in DisplayItems and in
                // SetItemSelection. A null input leaves the list empty.
                var candidates = items.Select(x => new ExportCandidate<T>(x, showStatusForWorkingCopyItems)).OrderBy(y => y.DisplayName);
                _items.AddRange(candidates);
            }
        }

        public IEnumerable<T> SelectedItems
        {
            get
            {
                // Materialised with ToList, so the returned list does not change if selections
                // change afterwards.
                return _items.Where(x => x.IsSelected).Select(y => y.Level).ToList();
            }
        }

        public IEnumerable<string> DisplayItems
        {
            get
            {
                return _items.Select(x => x.DisplayName);
            }
        }

        /// <summary>
        /// The index points into the sorted list; an out-of-range index throws from the List
        /// indexer.
        /// </summary>
        public void SetItemSelection(int index, bool isSelected)
        {
            _items[index].IsSelected = isSelected;
        }
    }

    public class ExportTemplateCandidatesViewModel : ExportCandidatesViewModel<FormatTemplate>
    {
        public ExportTemplateCandidatesViewModel(IEnumerable<FormatTemplate>? items) : base(items, false)
        {
        }
    }

    public class ExportContentCandidatesViewModel : ExportCandidatesViewModel<Content>
    {
        public ExportContentCandidatesViewModel(IEnumerable<Content> items, bool showStatusForWorkingCopyItems) : base(items, showStatusForWorkingCopyItems)
        {
        }
    }
}
