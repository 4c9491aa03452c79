/*
 * Edits a data cursor as three bindable properties (fetch on or off, fetch count, wrap) and
 * converts them to and from a CursorProperties object through Cursor, with the undo manager taken
 * from the layout settings.
 */
using ContentManager.DataModel;
using ZalvaTro.Base;

namespace ContentManager.UI.ViewModels.LiveData
{
	public class CursorEditorViewModel :
		DirtyViewModelBase
	{
		private bool _canFetch;
		private int _fetchCount = 1;
		private bool _canWrap;

		public CursorEditorViewModel(LayoutSettings settings) :
			base(settings?.UndoManager)
		{ }

		public CursorProperties Cursor
		{
			get
			{
				// While fetching is off the cursor reads as null, whatever count and wrap hold.
				if (this.CanFetch == false) return null;
				return new CursorProperties
				{
					FetchCount = this.FetchCount,
					CanWrap = this.CanWrap,
				};
			}
			set
			{
				// A null value turns fetching off and leaves the fetch count and wrap untouched.
				this.CanFetch = value != null;
				if (value != null)
				{
					this.FetchCount = value.FetchCount;
					this.CanWrap = value.CanWrap;
				}
			}
		}

		public bool CanFetch
		{
			get => _canFetch;
			set => Set(ref _canFetch, value);
		}

		public int FetchCount
		{
			get => _fetchCount;
			// Stores the value, then re-enters with it clamped to at least 1. Setting 0 stores 0,
			// then 1, and the nested call finds 1 unchanged and stops.
			set { if (Set(ref _fetchCount, value)) this.FetchCount = MathUtil.Clamp(value, 1, int.MaxValue); }
		}

		public bool CanWrap
		{
			get => _canWrap;
			set => Set(ref _canWrap, value);
		}
	}
}
