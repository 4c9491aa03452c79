/*
 * Plays one scheduled content as a one-item content set. It turns off the sequencer's schedule use
 * and exposes no triggers. Every play request carries the arguments given at construction.
 */
using System.Collections.Generic;
using ZalvaTro.Contracts.PlayerViews;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using System.Linq;

namespace Signage.ContentSets
{
	/// <summary>
	/// Plays a single item.
	/// </summary>
	internal class ContentSingletonPlayer : ContentSetPlayer
	{

		private readonly QueryContainer _arguments;

		/// <exclude/>
		public ContentSingletonPlayer(ScheduledContent scheduledContent, IContentPlayerCreator creator, IPlayerSynchronizer synchronizer, QueryContainer arguments, IPlayerContext playerContext, IConditionEvaluator conditionEvaluator) :
			base(new[] { scheduledContent }, creator, synchronizer, new ScheduledContentContext(playerContext, scheduledContent), conditionEvaluator)
		{
			// Schedule use is turned off for the sequencer of this single item.
			Sequencer.UseSchedule = false;
			_arguments = arguments;
		}

		/// <exclude/>
		public ScheduledContent ScheduledContent
		{
			// The sequencer was built from a one-element array, so First returns that item.
			get { return Sequencer.Contents.First(); }
		}

		/// <exclude/>
		public QueryContainer Arguments
		{
			get { return _arguments; }
		}

		/// <exclude/>
		protected override IEnumerable<TriggeredBehavior> Triggers
		{
			get { return Enumerable.Empty<TriggeredBehavior>(); }
		}

		/// <exclude/>
		protected override void HandlePlayRequest(PlayMessage message)
		{
			// The advance amount is kept, but the request's own arguments are replaced by the
			// stored ones.
			base.HandlePlayRequest(new PlayMessage(message.AdvanceAmount, _arguments));
		}

	}
}
