/*
 * A time-ordered run of touch points is recorded and tested against configured hot-spot sequences.
 * A sequence matches when the sample at each position falls inside the spot at the same position.
 * Add restarts the run when four seconds or more have passed since the previous sample. Test sorts
 * each sequence into exact, partial or no match, and clears the samples unless the input is still
 * only a prefix of some sequence. PlayerHotSpotSamplerTestResult just collects the two match
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ZalvaTro.Base;

namespace ZalvaTro.ContentPlayerShared
{
    public class PlayerHotSpotSampler
    {
        private readonly List<PlayerHotSpotSample> _hotSpotSamples = new List<PlayerHotSpotSample>();

        private readonly TimeSpan _maxHotSpotTouchInterval = TimeSpan.FromSeconds(4.0);

        public PlayerHotSpotSampler()
        {
        }

        public void Add(double x, double y)
        {
            DateTime now = DateTime.UtcNow;
            // A sample at 0 s and one at 3.9 s stay together, but a sample 4.1 s after the last
            // one clears the run and starts a new one with itself.
            if (_hotSpotSamples.Any() && now - _hotSpotSamples.Last().TimeStamp >= _maxHotSpotTouchInterval)
            {
                _hotSpotSamples.Clear();
            }
            _hotSpotSamples.Add(new PlayerHotSpotSample { TimeStamp = now, X = x, Y = y });
        }

        public PlayerHotSpotSamplerTestResult Test(IEnumerable<PlayerHotSpotSequence> configuredSequences, SizeD containerSize)
        {
            var result = new PlayerHotSpotSamplerTestResult();
            foreach (var configuredSequence in configuredSequences)
            {
                // Sequences that do not match are not recorded, and the order of the input is kept
                // within each result list.
                switch (MatchHotSpots(configuredSequence, containerSize))
                {
                    case HotSpotMatchResult.Partial:
                        result.AddPartialMatch(configuredSequence);
                        break;
                    case HotSpotMatchResult.Exact:
                        result.AddExactMatch(configuredSequence);
                        break;
                }
            }

            // The samples survive only when some sequence matched partially and none matched
            // exactly, so the next touch can extend the prefix.
            if (!result.PartialMatches.Any() && !result.ExactMatches.Any())
            {
                // We found no match at all, the sampled sequence is invalid and we have to start sampling all over again
                _hotSpotSamples.Clear();
            }
            else if (result.ExactMatches.Any())
            {
                // We found an exact match, we can now reset the sampler so that we are ready to
                // start sampling for matching input sequences
                _hotSpotSamples.Clear();
            }
            return result;
        }

        private HotSpotMatchResult MatchHotSpots(PlayerHotSpotSequence sequence, SizeD containerSize)
        {
            if (sequence.Spots == null || !sequence.Spots.Any() || !_hotSpotSamples.Any())
            {
                return HotSpotMatchResult.None;
            }
            // Input longer than the sequence can never match it.
            if (_hotSpotSamples.Count() > sequence.Spots.Count())
            {
                return HotSpotMatchResult.None;
            }

            for (int i = 0; i < _hotSpotSamples.Count(); i++)
            {
                var s = _hotSpotSamples[i];
                // Samples are compared position by position. For spots A, B and C, two samples
                // inside A and B give Partial, three inside A, B and C give Exact, and a second
                // sample outside B gives None.
                if (!sequence.Spots[i].Contains(s.X, s.Y, containerSize.Width, containerSize.Height))
                {
                    return HotSpotMatchResult.None;
                }

            }
            if (_hotSpotSamples.Count() != sequence.Spots.Count())
            {
                return HotSpotMatchResult.Partial;
            }
            return HotSpotMatchResult.Exact;
        }
    }

    /// <summary>
    /// This class holds the outcome of one Test call; sequences are only ever added to it.
    /// </summary>
    public class PlayerHotSpotSamplerTestResult
    {
        private readonly List<PlayerHotSpotSequence> _exactMatches = new List<PlayerHotSpotSequence>();

        public IEnumerable<PlayerHotSpotSequence> ExactMatches
        {
            get { return _exactMatches; }
        }

        private readonly List<PlayerHotSpotSequence> _partialMatches = new List<PlayerHotSpotSequence>();

        public IEnumerable<PlayerHotSpotSequence> PartialMatches
        {
            get { return _partialMatches; }
        }

        public PlayerHotSpotSamplerTestResult()
        {
        }

        public void AddExactMatch(PlayerHotSpotSequence exactMatch)
        {
            _exactMatches.Add(exactMatch);
        }

        public void AddPartialMatch(PlayerHotSpotSequence partialMatch)
        {
            _partialMatches.Add(partialMatch);
        }
    }
}
