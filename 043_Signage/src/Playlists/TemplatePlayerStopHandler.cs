using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using static ContentManager.DataModel.DeploymentData;
using Signage.Contents;
using Signage.ContentSets;
using Signage.Templates;

namespace Signage.Playlists
{
    /// <summary>
    /// Decides, once at construction, how the playlist reacts when a template player stops; call
    /// ComputePlayerArgsResult afterwards to fill the stop result and WantNextCandidate.
    /// </summary>
    internal class TemplatePlayerStopHandler
    {
        private readonly TemplatePlayerStopEventArgs _args;
        private ScheduledContent _nextCandidate;

        public TemplatePlayerStoppedResponse Response { get; private set; }
        public bool WantNextCandidate { get; private set; }

        public TemplatePlayerStopHandler(TemplatePlayerStopEventArgs args,
                                         Playlist playlist,
                                         ContentSequencer<ScheduledContent> sequencer,
                                         RestartBehavior? pendingInterruptionBehavior)
        {
            _args = args;
            ComputeResponse(playlist, sequencer, pendingInterruptionBehavior);
        }

        private ScheduledFormatTemplate ScheduledTemplate => _args.TemplatePlayer.ScheduledTemplate;

        private void ComputeResponse(Playlist playlist,
                                     ContentSequencer<ScheduledContent> sequencer,
                                     RestartBehavior? pendingInterruptionBehavior)
        {
            TemplatePlayerStoppedResponse response;

            // A pending interruption that waits for the template to end wins over everything else;
            // no peek is made and AtLastCandidate is left untouched.
            if (pendingInterruptionBehavior == RestartBehavior.WhenTemplateEnds)
            {
                response = TemplatePlayerStoppedResponse.Interruption;
            }
            else
            {
                _nextCandidate = PeekNextCandidate(sequencer);

                // Checked before the set player's reason, so a request that would land on the same
                // template still yields NextIsSame.
                if (_nextCandidate == ScheduledTemplate)
                {
                    response = TemplatePlayerStoppedResponse.NextIsSame;
                }
                else if (DoesSetPlayerHaveReason)
                {
                    response = TemplatePlayerStoppedResponse.NextIsDifferent;
                }
                else if (DoesContentPlayerNeedNextCandidate)
                {
                    // Content player results are relevant when the set player has no reason to tell.
                    response = TemplatePlayerStoppedResponse.NextIsDifferent;
                }
                else
                {
                    response = TemplatePlayerStoppedResponse.None;
                }

                CheckIfAtLastCandidate(playlist);
            }

            Response = response;
        }

        private bool DoesSetPlayerHaveReason => _args.RegionArgs.SetArgs.Reason.HasValue;

        private bool DoesContentPlayerNeedNextCandidate
        {
            get
            {
                // Content player requests for a next candidate are irrelevant for these reasons
                ContentPlayerStopReason reason = _args.RegionArgs.SetArgs.PlayerArgs.Reason;
                return reason != ContentPlayerStopReason.RegionRequested
                       && reason != ContentPlayerStopReason.TemplateRequested
                       && reason != ContentPlayerStopReason.SpecificPlayRequested;
            }
        }

        private ScheduledContent PeekNextCandidate(ContentSequencer<ScheduledContent> sequencer)
        {
            // Keep a fresh, independent sequencer containing a live snapshot of the playlist.
            // The peek will travel only in this independent post-play sequencer - not the main one.
            // This is to avoid read contention (and complexity) when computing the feed candidate. 
            var peek = (ContentSequencer<ScheduledContent>)sequencer.Clone();
            // Seeking to the stopped template first makes Advance return the item after it, not
            // the item after the main sequencer's position.
            peek.Seek(ScheduledTemplate);
            peek.Advance();
            return peek.Current;
        }

        /// <summary>
        /// Marks the last candidate when there is no next item or the next sits at or before the
        /// played one in playlist order, meaning the sequence wrapped; for example, played index 3
        /// and next index 0.
        /// </summary>
        private void CheckIfAtLastCandidate(Playlist playlist)
        {
            List<ScheduledContent> schItems = playlist.ScheduledItems.ToList();
            int playedItemIndex = FindScheduledItemIndex(ScheduledTemplate, schItems);
            if (_nextCandidate == null || playedItemIndex >= FindScheduledItemIndex(_nextCandidate, schItems))
            {
                _args.AtLastCandidate = true;
            }
        }

        private int FindScheduledItemIndex(ScheduledContent itemToFind, List<ScheduledContent> schItems)
        {
            // Matches by reference, not equality; an item not in the list gives -1.
            return schItems.FindIndex(item => ReferenceEquals(item, itemToFind));
        }

        public void ComputePlayerArgsResult(IPlayer parentPlayer)
        {
            // Result stays null when the set arguments carry no player arguments, so every write
            // to it below is guarded.
            StopResult result = _args.RegionArgs.SetArgs.PlayerArgs?.Result;

            bool wantNextCandidate = false;

            switch (Response)
            {
                case TemplatePlayerStoppedResponse.Interruption:
                    if (result != null) result.PlaylistInterrupted = true;
                    break;

                case TemplatePlayerStoppedResponse.NextIsSame:
                    // If we are in the context of the set player requesting a next candidate,
                    // (and not from the content player) all is fine and nothing special to do.
                    if (parentPlayer == null)
                    {
                        if (result == null)
                        {
                            Logging.Logger.Error(
                                "TemplatePlayer.Stopped raised when the next template is the same, and without a source player causing the event. Playing next candidate anyway.");
                            wantNextCandidate = true;
                        }
                        else
                        {
                            // The next candidate will "Open" (not only "Initialize" as is normally the case when
                            // DidSequenceRegionEnd is false).
                            result.DidSequenceRegionEnd = false;
                        }
                    }

                    break;

                case TemplatePlayerStoppedResponse.NextIsDifferent:
                    // This is an error for the Sequence Region due to circular track requests.
                    if (result != null && result.NextItemPlayed)
                    {
                        Logging.Logger.Error("ContentPlayerStopResult.NextItemPlayed already set. Continuing with next template anyway.");
                    }

                    wantNextCandidate = true;
                    if (result != null) result.NextItemPlayed = true;
                    break;
            } // switch Response

            // Only NextIsDifferent, or NextIsSame with neither a parent player nor a result, asks
            // for the next candidate; None and Interruption never do.
            WantNextCandidate = wantNextCandidate;
        }
    }
}
