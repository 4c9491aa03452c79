using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace ZalvaTro.Download.LiveData
{
	/// <summary>
	/// Live data needed to provide all availability markup replacements.
	/// </summary>
	/// <remarks>
	/// Live data is required when rendering the following markup types:
	/// <list type="bullet">
	/// <item><description><see cref="ContentManager.DataModel.DataKeyMarkup"/></description></item>
	/// <item><description><see cref="ContentManager.DataModel.SystemMarkup"/></description></item>
	/// </list>
	/// </remarks>
	public class LiveDataContainer : ICloneable
	{
		private IPlayerContext? _context;
		private  int           _pageIndex;

		public LiveDataContainer()
		{
			// Data keys are matched with the comparer that Event exposes, so lookups follow the
			// same key rules as event data.
			Data = new Dictionary<string, object>(Event.Comparer);
		}

		public LiveDataContainer(IPlayerContext context) : this()
		{
			_context = context;
		}

		#region Printing

		public bool IsPrinting { get; set; }
		#endregion

		public object Clone()
		{
			// Shallow copy: Data and EventList are the same objects as in the original, so changes
			// to them show in both containers. The context is copied from the field, so a missing
			// context stays unset rather than becoming a basic one.
			return new LiveDataContainer(_context)
			       {
				       CurrentIndex  = CurrentIndex,
				       VisibleRowCount = VisibleRowCount,
				       Data   = Data,
				       Event         = Event,
				       EventList     = EventList,
				       ParentEvent   = ParentEvent,
				       PageIndex     = PageIndex,
				       IsPrinting    = IsPrinting,
			       };
		}

		/// <summary>
		/// The current event.
		/// </summary>
		public Event? Event { get; set; }

		/// <summary>
		/// The event's list parent.
		/// </summary>
		/// <value>
		/// When set, this property reduces the data retrievals required by query countdown and query progress bar components
		/// when this container is part of a list hiercharchy. The property could be <c>null</c> for a list that does not
		/// have or know about a list parent.
		/// </value>
		public Event? ParentEvent { get; set; }

		/// <summary>
		/// Player context; a basic context when none was assigned.
		/// </summary>
		public IPlayerContext Context
		{
			// A new basic context is built on every read while none is assigned; it is never
			// stored.
			get => _context ?? new BasicContext();
			set => _context = value;
		}

		/// <summary>
		/// Soft replacement for mark-up components requiring data key access.
		/// </summary>
		/// <remarks>
		/// Data keys allow a user to define a key/value pair based on content (keys) and user (params) data. 
		/// </remarks>
		public IDictionary<string, object> Data { get; set; }

		/// <summary>
		/// The event list.
		/// </summary>
		public List<Event> EventList { get; set; } = new List<Event>();

		/// <summary>
		/// Index representing first event in <see cref="EventList"/> when list is fetching by range.
		/// </summary>
		public int CurrentIndex { get; set; }

		/// <summary>
		/// Number of event available; zero when there are no events.
		/// </summary>
		public virtual int RowCount => EventList?.Count ?? 0;

		/// <summary>
		/// Number of events representing one list page to render.
		/// </summary>
		/// <remarks>
		/// When a list/EPG page number is 3 and <see cref="VisibleRowCount"/> is 5, events 10 to 14 will be rendered for list
		/// 1.
		/// </remarks>
		public int VisibleRowCount { get; set; }

		/// <summary>
		/// Check whether paging back is possible since currently at first item.
		/// </summary>
		public bool HasPrevPage => CurrentIndex > 0;

		/// <summary>
		/// Check whether paging forward is possible since currently at center of list and
		/// there are enough records left to reach end of list.
		/// </summary>
		public bool HasNextPage => CurrentIndex + VisibleRowCount < EventList.Count;

		/// <summary>
		/// Page index representing active list page to render using data in <see cref="EventList"/> collection.
		/// </summary>
		public int PageIndex
		{
			get => _pageIndex;
			set
			{
				// Negative page indexes are clamped to zero, so -2 becomes 0.
				if (value < 0)
				{
					value = 0;
				}

				_pageIndex = value;
			}
		}

		public void SetEvent(int index)
		{
			// Throws ArgumentOutOfRangeException when index is outside EventList.
			Event = EventList[index];
		}

	}
}
