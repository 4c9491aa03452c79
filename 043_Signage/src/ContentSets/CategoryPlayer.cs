/*
 * Plays the scheduled contents of one scheduled category through the shared content-set player
 * base, which receives a ScheduledContentContext wrapping the player context for that category.
 * The constructor builds a fixed trigger list from the category's behaviors, and the base reads it
 * through Triggers. Once initialization is handled, the after-start event is raised unless the
 * player was already disposed. CategoryPlayEventArgs carries a play request together with its
 * category.
 */
using System.Collections.Generic;
using System.Linq;

using ContentManager.DataModel;

using ZalvaTro.Contracts.PlayerViews;
using ZalvaTro.Download.Context;

using static Logging;

namespace Signage.ContentSets
{
	/// <summary>
	/// A category player is a type of <see cref="ContentSetPlayer" />
	/// that is responsible for playing <see cref="ContentManager.DataModel.IScheduled">scheduled</see>
	/// <see cref="ContentManager.DataModel.Category">categories</see> .
	/// </summary>
	public class CategoryPlayer : ContentSetPlayer
	{
		public CategoryPlayer(ScheduledCategory scheduledCategory, IContentPlayerCreator creator,
			IPlayerSynchronizer synchronizer, IPlayerContext playerContext, IConditionEvaluator conditionEvaluator)
			: base(scheduledCategory.ScheduledContents, creator, synchronizer, new ScheduledContentContext(playerContext, scheduledCategory), conditionEvaluator)
		{
			ScheduledCategory = scheduledCategory;

			// The order is play behaviors, each bound to a new play trigger event, then click
			// behaviors made interactive, then the category's own triggered behaviors. _triggers
			// is set by a field initializer, so the list already exists when this runs.
			_triggers.AddRange(
				(ScheduledCategory == null
					? Enumerable.Empty<TriggeredBehavior>()
					: ScheduledCategory.PlayBehaviors.Select(behavior => new TriggeredBehavior(new PlayTriggerEvent(), behavior))
							.Concat(ScheduledCategory.ClickBehaviors.Select(behavior => TriggeredBehavior.CreateInteractive(behavior)))
							.Concat(ScheduledCategory.TriggeredBehaviors))
			);
		}

		/// <summary>
		/// The <see cref="ScheduledContent"/> that this player is initialized with.
		/// </summary>
		public ScheduledCategory ScheduledCategory
		{
			get;
		}

		public override string ToString()
		{
			return "Category player for scheduled category " + ScheduledCategory?.ToString();
		}

		private readonly List<TriggeredBehavior> _triggers = new List<TriggeredBehavior>();
		protected override IEnumerable<TriggeredBehavior> Triggers
		{
			get
			{
				// The read-only wrapper stops callers of Triggers from changing the list built in
				// the constructor.
				return _triggers.AsReadOnly();
			}
		}

		protected override void HandleInitialized()
		{
			// Skips the after-start event when disposal happened before initialization finished.
			if (IsDisposed)
			{
				return;
			}

			RaiseAfterStart();
		}
	}

	internal class CategoryPlayEventArgs : ContentSetPlayEventArgs
	{
		public CategoryPlayEventArgs(ScheduledCategory scheduledCategory, Contents.PlayRequest request)
			: this(scheduledCategory, request.Content, request.Arguments, request.AdditionalPlayBehaviors, request.Rewind)
		{
		}

		private CategoryPlayEventArgs(ScheduledCategory scheduledCategory, Content content, QueryContainer arguments,
			IEnumerable<InteractiveClickBehavior> additionalPlayBehaviors, bool rewind)
			: base(scheduledCategory, content, arguments, additionalPlayBehaviors, rewind)
		{
		}

		public ScheduledCategory ScheduledCategory
		{
			get
			{
				// The cast holds because both constructors pass a ScheduledCategory as the
				// scheduled content.
				return (ScheduledCategory)ScheduledContent;
			}
		}
	}
}
