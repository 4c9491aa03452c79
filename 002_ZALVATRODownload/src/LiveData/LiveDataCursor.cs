/*
 * Hands out events from a held list in batches of the absolute FetchCount, stepping forward or
 * backward and, when CanWrap is set, wrapping past either end. SetData must be called before Fetch
 * or Shuffle; it copies the events and resets the position, and Fetch then moves the index after
 * each batch. Shuffle reorders the held copy, using the last fetched row's hash unless a hash is
 * given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace ZalvaTro.Download.LiveData
{
	/// <summary>
	/// Faciliate cursor data retrieval in 3.0 file mode.
	/// </summary>
	public class LiveDataCursor
	{
		private int                      _index;
		private int?                     _lastRowFetchedHashCode;
		private IList<Event> _data;

		public LiveDataCursor(CursorProperties properties)
		{
			if (properties == null)
			{
				throw new ArgumentNullException(nameof(properties));
			}

			Properties  = (CursorProperties)properties.Clone();

			Reset();
		}

		#region Data Handling

		public CursorProperties Properties { get; }

		public bool Eod { get; private set; }

		/// <summary>
		/// Enumeration's hash code. 
		/// </summary>
		public int? DataHashCode { get; private set; }

		public void SetData(IEnumerable<Event> data, int dataHashCode)
		{
			// ToList makes a new list, so Shuffle reorders the cursor's copy rather than the
			// caller's sequence.
			_data            = data.ToList();
			DataHashCode = dataHashCode;

			Reset();
		}

		public void Reset()
		{
			_index = 0;
			Eod    = false;
		}

		public LiveDataContainer Fetch()
		{
			int total     = _data.Count;
			int fetchable = Math.Abs(Properties.FetchCount);
			var list      = new List<Event>(fetchable);

			if (total == 0 || fetchable == 0)
			{
				_lastRowFetchedHashCode = null;
				return new CursorLiveDataContainer(0) { EventList = list };
			}

			// 3.0 step over cursor properties.StepCount, which is always ABS 1
			int     next  = _index;
			// The sign sets direction: FetchCount -3 from index 1 yields rows 1 and 0, then the
			// last row with wrapping, or stops after two rows without it.
			var sign = Math.Sign(Properties.FetchCount);

			for (var i = 0; i < fetchable; i++)
			{
				if (next >= total)
				{
					Eod = true;

					if (!Properties.CanWrap)
					{
						break;
					}

					next = 0;
				}
				else if (next < 0)
				{
					Eod = true;

					if (!Properties.CanWrap)
					{
						break;
					}

					next = total - 1;
				}

				list.Add(_data[next]);

				next += sign;
			}

			// 3.0 use the end of the data as when to reverse direction
			if (next >= total)
			{
				// A batch ending exactly at an end sets Eod now, without waiting for another
				// Fetch.
				Eod = true;

				if (Properties.CanWrap)
				{
					next = 0;
				}
			}
			else if (next < 0)
			{
				Eod = true;

				if (Properties.CanWrap)
				{
					next = total - 1;
				}
			}

			_index = next;
			// An empty batch from an exhausted non-wrapping cursor clears the hash.
			_lastRowFetchedHashCode = list.LastOrDefault()?.GetHashCode();

			return new CursorLiveDataContainer(_data.Count) { EventList = list };
		}

		public void Shuffle(ShuffleProperties shuffleProperties, int? lastItemHashCode)
		{
			LiveDataRetriever.Shuffle(_data, shuffleProperties, lastItemHashCode ?? _lastRowFetchedHashCode);
		}
		#endregion

		private class CursorLiveDataContainer : LiveDataContainer
		{
			/// <summary>
			/// RowCount reports the full data count, not the batch size.
			/// </summary>
			public CursorLiveDataContainer(int rows) { RowCount = rows; }

			public override int RowCount { get; }
		}
	}
}
