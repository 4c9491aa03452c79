using System;
using System.Collections.Generic;
using System.Linq;

using ContentManager.DataModel;

using ZalvaTro.Download.Context;

namespace Signage.ContentSets
{
	internal class ContentSequencer<T> : ICloneable where T : IScheduled
	{
		private const int NoCandidate = -1;
		private readonly IPlayerContext _context;

		/// <summary>
		/// -1 marks no current item; Current then returns default(T).
		/// </summary>
		public int CandidateIndex { get; private set; } = NoCandidate;

		private readonly List<T> _candidates = new List<T>();

		public ContentSequencer(IPlayerContext playerContext, IConditionEvaluator conditionEvaluator)
		{
			_context = playerContext;
			PlayConditionEvaluator = conditionEvaluator;
			UseSchedule = true; // default
		}

		private IConditionEvaluator PlayConditionEvaluator { get; }

		#region Content, candidates and current
		/// <summary>
		/// The content we are sequencing from including content that may not be scheduled at the moment.
		/// </summary>
		public IEnumerable<T> Contents { get; private set; }

		public void SetContents(IEnumerable<T> contents, bool preserveCurrent)
		{
			if (contents == null)
			{
				return;
			}

			// Current must be read before Contents is replaced, because RefreshCandidates rebuilds
			// the list the index points into.
			var current = Current;

			Contents = contents.ToList();

			if (preserveCurrent)
			{
				RefreshCandidates();
				// IndexOf gives -1, equal to NoCandidate, when the old item is no longer
				// scheduled.
				CandidateIndex = ReferenceEquals(current, null) ? NoCandidate : _candidates.IndexOf(current);
			}
			else
			{
				_candidates.Clear();
				CandidateIndex = NoCandidate;
			}
		}

		public int CandidateCount => _candidates.Count;

		public T CandidateAt(int index) => _candidates[index];

		/// <summary>
		/// Is there a candidate in the current index?
		/// </summary>
		public bool HasCandidate => CandidateIndex != NoCandidate;

		/// <summary>
		/// Does this sequence have any Contents (scheduled or not) to play?
		/// </summary>
		public bool HasContent
		{
			get
			{
				// Throws if SetContents has never been given a non-null list, since Contents is
				// then null.
				return Contents.FirstOrDefault() != null;
			}
		}

		/// <summary>
		/// Are we at the first candidate of our candidate list?
		/// </summary>
		public bool AtFirstCandidate => _candidates.Count > 0 && CandidateIndex == 0;

		/// <summary>
		/// Are we at the last candidate of our candidate list?
		/// </summary>
		public bool AtLastCandidate => _candidates.Count > 0 && CandidateIndex == _candidates.Count - 1;

		/// <summary>
		/// Gets the item at the current index of our list of candidates.
		/// </summary>
		public T Current =>
			CandidateIndex < 0 || CandidateIndex >= _candidates.Count
				? default(T)
				: _candidates[CandidateIndex];

		#endregion

		/// <summary>
		/// Should we filter ScheduledContent based on the schedule?  True except for scrapbook type scenarios.
		/// </summary>
		public bool UseSchedule { get; set; }

		#region Restructuring available candidates
		/// <summary>
		/// Explicitly set the candidate index. If the index is unavailable in our list of candidates, it set to 'null',
		/// otherwise it is set to the specified index. This also triggers RefreshCandidates, so the candidate for the index
		/// is validated against the schedule.
		/// </summary>
		/// <param name="index"></param>
		internal void SetCandidateIndex(int index)
		{
			RefreshCandidates();
			CandidateIndex = _candidates.Count > 0 && index >= 0 && index < _candidates.Count ? index : NoCandidate;
		}

		/// <summary>
		/// Positions the sequencer at the specified candidate, or if the candidate is not available because it is not in the list
		/// of available candidates, it will find an item in the set of candidates that comes before the sepecified candidate, and
		/// seek to where that candidate is instead.
		///
		/// If the specified candidate does not yet happen, the sequencer will rewind from the specified candidate until it finds
		/// a candidate that has happened, represented by an item in the candidate list.
		///
		/// If no candidate happens yet, the candidate index will get set to null (which causes Current to be null).
		/// </summary>
		/// <param name="candidate"></param>
		public void Seek(T candidate)
		{
			var candidateIndex = _candidates.IndexOf(candidate);

			if (candidateIndex < 0)
			{
				// Walks back through all contents from the requested item to the nearest earlier
				// one that is a candidate; for contents A,B,C with only A scheduled, seeking C
				// lands on A.
				IList<T> all = new List<T>(Contents);
				for (var i = all.IndexOf(candidate) - 1; i >= 0; i--)
				{
					candidateIndex = _candidates.IndexOf(all[i]);
					if (candidateIndex >= 0)
					{
						break;
					}
				}

				if (candidateIndex < 0)
				{
					candidateIndex = NoCandidate;
				}
			}

			CandidateIndex = candidateIndex;
		}

		/// <summary>
		/// Jumps back to the beginning of the sequence -- without waiting for sequence to end.
		/// </summary>
		public void Restart()
		{
			CandidateIndex = NoCandidate;
			RefreshCandidates();
		}

		/// <summary>
		/// Reset the list of candidates so that it is representative of our
		/// current content, whilst filtering out scheduled content that doesn't apply today.
		/// </summary>
		/// <returns>
		/// The value that Current had before re-evaluating the candidates. This allows
		/// the caller to know that changes to content happened as a result of this call.
		/// </returns>
		private T RefreshCandidates()
		{
			// Time is read once so every item is checked against the same instant.
			var dtNow = _context.TimeSource.Now;
			var current = Current;
			_candidates.Clear();

			foreach (var scheduled in Contents)
			{
				if (!UseSchedule || ScheduleOccursOn(scheduled, dtNow))
				{
					_candidates.Add(scheduled);
				}
			}

			if (_candidates.Count == 0)
			{
				CandidateIndex = NoCandidate;
			}
			else
			{
				// An index past the shrunken list wraps to the first candidate; a still valid
				// index is kept even if it now points at a different item.
				if (CandidateIndex > (_candidates.Count - 1))
				{
					CandidateIndex = 0;
				}
			}

			return current;
		}
		#endregion

		#region Schedule and conditions
		/// <summary>
		/// Determines if a scheduled item is still scheduled to play from its
		/// own (optional) recurrence and its conditions.
		/// </summary>
		private bool ScheduleOccursOn(IScheduled schItem, DateTime now)
		{
			if (!schItem.HasContent)
			{
				return false;
			}

			var ret = false;

			// Best to get the effective condition since that determines if it can be played from us.
			// If we have no value object in schItem's heirarchy, the condition is result is true.
			var cond = schItem.EffectiveCondition;

			// Items with an absolute schedule are never candidates here; conditions are checked
			// before recurrence.
			if (ConditionResult(cond, schItem) && !schItem.HasAbsoluteSchedule && Recurrence.ScheduleOccursOn(schItem, now))
			{
				// A category counts only if at least one of its children is also scheduled now,
				// checked by the same rules.
				if (schItem is ScheduledCategory cat)
				{
					// Categories: find at least one circular item within its group to match the occurrence time and recurrence.
					foreach (ScheduledContent si in cat.ScheduledContents)
					{
						// Pass in the category item so that parent conditions are also in effect...
						if (ScheduleOccursOn(si, now))
						{
							ret = true;
							break;
						}
					}
				}
				else
				{
					// Items that are not categories.
					ret = true;
				}
			}

			return ret;
		}

		/// <summary>
		/// Determines whether a given <paramref name="condition"/> against a particular <paramref name="schItem"/> is true or false.
		/// </summary>
		/// <param name="condition">
		/// The <see cref="BooleanValue"/> instance to test the result of.
		/// </param>
		/// <param name="schItem">
		/// The <see cref="IScheduled"/> instance that the condition represents or is a parent of.
		/// </param>
		/// <returns>
		/// <c>True</c> if <paramref name="condition"/> is <c>null</c>, there is no player context, or the condition
		/// evaulates to <c>True</c>; otherwise, <c>false</c> is returned.
		/// </returns>
		internal bool ConditionResult(BooleanValue condition, IScheduled schItem)
		{
			var ret = true;

			// A null condition or no player context counts as true.
			if (condition != null && _context != null)
			{
				ret = PlayConditionEvaluator.ConditionResult(condition, _context, schItem);
			}

			return ret;
		}

		internal bool ConditionResult(BooleanValue condition, IPlayerContext context)
		{
			return PlayConditionEvaluator.ConditionResult(condition, context);
		}
		#endregion

		#region Non-sequencial changes within our available candidates
		private void Back()
		{
			if (_candidates.Count > 0)
			{
				// Stepping back from index 0 or from no candidate wraps to the last item.
				CandidateIndex = CandidateIndex > 0 ? CandidateIndex - 1 : _candidates.Count - 1;
			}
			else
			{
				CandidateIndex = NoCandidate;
			}
		}

		private void Forth()
		{
			// From NoCandidate, -1 + 1 gives 0, so the first step starts at the beginning; from
			// the last index it wraps to 0.
			CandidateIndex = _candidates.Count > 0 ? (CandidateIndex + 1) % _candidates.Count : NoCandidate;
		}

		/// <summary>
		/// Moves to the next candidate while avoiding selecting a candidate
		/// that is the same as the current candidate.
		/// Intended to be used when the current candidate has finished playing.
		/// </summary>
		public void Advance()
		{
			var current = RefreshCandidates();
			T candidate;
			do
			{
				Forth();
				// Stops on reaching index 0, so the loop never cycles; with one candidate the same
				// item is chosen again.
				if (CandidateIndex <= 0 || _candidates.Count <= 1)
				{
					// We've reached the end or only have one item;
					break;
				}

				candidate = _candidates[CandidateIndex];
			} while (candidate.Equals(current));
		}

		/// <summary>
		/// Moves to the previous candidate while avoiding selecting a candidate
		/// that is the same as the current candidate.
		/// Intended to be used when the current candidate was determined to not be playable, and having just
		/// refreshed candidates, determined that the previous item is playable.
		/// </summary>
		public void Rewind()
		{
			var current = RefreshCandidates();
			T candidate;
			do
			{
				Back();
				if (CandidateIndex <= 0 || _candidates.Count <= 1)
				{
					// We've reached the end or only have one item;
					break;
				}

				candidate = _candidates[CandidateIndex];
			} while (candidate.Equals(current));
		}

		public ContentSequencerIteratorResult<T> IterateCandidates(bool goForward, bool canWrap, Func<T, bool> callback)
		{
			ArgumentNullException.ThrowIfNull(callback);

			var oldCandidate = RefreshCandidates();

			ContentSequencerIteratorResult<T> ret;

			if (_candidates.Count == 0)
			{
				// An empty list after having had a current item reports WrapNotAllowed, not
				// NoCandidates.
				ret = oldCandidate != null
					? new ContentSequencerIteratorResult<T>(ContentSequencerIteratorReason.WrapNotAllowed)
					: new ContentSequencerIteratorResult<T>(ContentSequencerIteratorReason.NoCandidates);
			}
			else
			{
				#region Seek by value when previous Current content is found
				// Seek to old Current value based upon equating equals, if it is still a current candidate.
				// This allows us to select the next candidate relative to the old one as a starting point.
				if (null != oldCandidate)
				{
					// Repositions by Equals, since RefreshCandidates may have shifted the old
					// item's index; FindIndex gives -1 if it is gone.
					CandidateIndex = _candidates.FindIndex(candidate => candidate.Equals(oldCandidate));
				}
				#endregion

				#region Get start index from Current or the end of the candidate set if Current is null
				// Should now be at the old candidate index. Remember the index we are starting at so we know where to stop
				// iterating after we have made our first callback invocation.
				//   So, if we call Forth(), the last index will be the last candidate index.
				//   If we call Back, the last index will be zero.
				var stopIndex = CandidateIndex >= 0 ? CandidateIndex : (goForward ? _candidates.Count - 1 : 0);
				#endregion

				do
				{
					ret = IterateToNextCandidate(goForward, canWrap);
					// A refused wrap ends iteration before the callback sees another candidate.
					ret ??= ProcessCurrentCandidate(callback, stopIndex);
				} while (ret == null);
			}

			return ret;
		}

		private ContentSequencerIteratorResult<T> IterateToNextCandidate(bool goForward, bool canWrap)
		{
			#region Move to the next candidate in the sequence
			bool didSucceed;
			if (goForward)
			{
				//Forward: Do not go forward if we cannot wrap and wrapping would be required to go forward
				didSucceed = canWrap || CandidateIndex != _candidates.Count - 1;
				if (didSucceed)
				{
					Forth();
				}
			}
			else
			{
				// Backwards: Do not go backward if we cannot wrap and wrapping would be required to go backward
				didSucceed = canWrap || CandidateIndex != 0;
				if (didSucceed)
				{
					Back();
				}
			}
			#endregion

			return !didSucceed
				? new ContentSequencerIteratorResult<T>(ContentSequencerIteratorReason.WrapNotAllowed)
				: null;
		}

		private ContentSequencerIteratorResult<T> ProcessCurrentCandidate(Func<T, bool> callback, int stopIndex)
		{
			#region Invoke the callback for the current candidate
			var current = Current;
			// The callback returns false to stop, and that candidate is handed back in the result.
			if (!callback.Invoke(current))
			{
				// Callback has canceled operation.
				return new ContentSequencerIteratorResult<T>(ContentSequencerIteratorReason.CallbackStopped, current);
			}
			#endregion

			#region Stop if we reached the ending (stopping) index
			if (CandidateIndex == stopIndex)
			{
				// Zero candidate set is prevented by first condition so there must be at least one candidate (of
				// which Current is) at this point.
				return new ContentSequencerIteratorResult<T>(ContentSequencerIteratorReason.Completed);
			}
			#endregion

			return null;
		}
		#endregion

		#region IClonable Members
		public object Clone()
		{
			return new ContentSequencer<T>(this);
		}

		private ContentSequencer(ContentSequencer<T> source) : this(source._context, source.PlayConditionEvaluator)
		{
			Contents = source.Contents == null ? null : new List<T>(source.Contents);
			// The candidates and index are copied, then refreshed against the clock, so a clone
			// may end with a different Current from its source.
			_candidates = new List<T>(source._candidates);
			CandidateIndex = source.CandidateIndex;
			UseSchedule = source.UseSchedule;
			RefreshCandidates();
		}
		#endregion
	}

	public enum ContentSequencerIteratorReason { Completed, CallbackStopped, NoCandidates, WrapNotAllowed }

	internal class ContentSequencerIteratorResult<T>
	{
		public ContentSequencerIteratorReason Reason { get; }
		public T Candidate { get; }

		public ContentSequencerIteratorResult(ContentSequencerIteratorReason reason): this(reason, default(T))
		{
		}

		public ContentSequencerIteratorResult(ContentSequencerIteratorReason reason, T candidate)
		{
			Reason = reason;
			Candidate = candidate;
		}
	}
}
