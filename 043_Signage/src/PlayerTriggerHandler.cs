/*
 * Gathers a player's triggered behaviors and runs them as interaction performers when play, stop
 * or variable-set triggers fire or a behavior is requested directly. The constructor builds one
 * list from the item plus any extra play behaviors in the initial state, and the properties filter
 * it by trigger event type. Every run creates a performer through the host's PerformerFactory and
 * stamps it with SourceEvent. PerformerExecute is raised before Perform starts, and the performer
 * is disposed by its own Finished or Error event.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using ContentManager.DataModel;
using ContentManager.Util;

using ZalvaTro.Download.LiveData;

using Signage.Contents;
using Signage.Performers;
using Signage.Playlists;

namespace Signage 
{
    internal class PlayerTriggerHandler 
    {
        /// <summary>
        /// The list is filled once in the constructor in this order: legacy play behaviors, legacy
        /// click behaviors, triggered behaviors, then additional play behaviors.
        /// </summary>
        private readonly List<TriggeredBehavior> _triggers = new List<TriggeredBehavior>();

        public PlayerTriggerHandler(IPlayer hostPlayer, LiveDataContainer container, ITriggeredBehaviorProvider item, InitialState state) 
        {
            HostPlayer = hostPlayer;
            Container = container;

            if (item != null) 
            {
                // For legacy items, play behaviors get a PlayTriggerEvent and click behaviors
                // become interactive triggers, both ahead of the item's TriggeredBehaviors.
                if (item.SupportsLegacyClickBehaviors) 
                {
                    _triggers.AddRange(item.PlayBehaviors.Select(behavior => new TriggeredBehavior(new PlayTriggerEvent(), behavior)));
                    _triggers.AddRange(item.ClickBehaviors.Select(behavior => TriggeredBehavior.CreateInteractive(behavior)));
                    _triggers.AddRange(item.TriggeredBehaviors);
                }
                else 
                {
                    _triggers.AddRange(item.TriggeredBehaviors);
                }
            }

            // A null state or null list adds nothing. Otherwise these behaviors join the play
            // triggers and run with InvokePlayTriggers.
            if (state?.AdditionalPlayBehaviors != null) 
            {
                _triggers.AddRange(state.AdditionalPlayBehaviors.Select(behavior => new TriggeredBehavior(new PlayTriggerEvent(), behavior)));
            }
        }

        private IPlayer HostPlayer { get; set; }

        private LiveDataContainer Container { get; set; }

        public Event SourceEvent { get; set; }

        /// <summary>
        /// AsReadOnly keeps callers from altering the list through this property.
        /// </summary>
        public IEnumerable<TriggeredBehavior> Triggers => _triggers.AsReadOnly();

        public IEnumerable<TriggeredBehavior> InteractionTriggers => TriggersWithEventType<InteractiveTriggerEvent>();

        public IEnumerable<TriggeredBehavior> TriggersWithEventType<T>() where T : TriggerEvent 
        {
            return _triggers.Where(trigger => trigger.Event is T);
        }

        public IEnumerable<InteractiveClickBehavior> PlayBehaviors => _triggers.Where(trigger => trigger.Event is PlayTriggerEvent).Select(trigger => trigger.Behavior);

        private IEnumerable<TriggeredBehavior> StopTriggers => TriggersWithEventType<StopTriggerEvent>();

        private IEnumerable<TriggeredBehavior> VariableTriggers => TriggersWithEventType<VariableTriggerEvent>();

        /// <summary>
        /// Occurs after a <see cref="InteractionPerformer"/> is executed.
        /// </summary>
        public event EventHandler<FieldEventArgs<InteractionPerformer>> PerformerExecute;

        protected virtual void OnPerformerExecute(FieldEventArgs<InteractionPerformer> e) 
        {
            PerformerExecute?.Invoke(this, e);
        }

        public void PerformBehavior(InteractiveClickBehavior behavior, PlayReason playReason) 
        {
            PerformBehavior(behavior, Container, playReason);
        }

        public virtual void PerformBehavior(InteractiveClickBehavior behavior, LiveDataContainer container, PlayReason playReason) 
        {
            // When the factory returns null, nothing runs and PerformerExecute is not raised.
            InteractionPerformer performer = HostPlayer.PlaylistPlayer.PlaylistPlayerService.PerformerFactory.CreatePerformer(HostPlayer, behavior, container, playReason);

            if (performer == null) 
            {
                return;
            }

            performer.SourceEvent = SourceEvent;

            if (behavior is PlayContentClickBehavior pccb) 
            {
                // Push is turned on only when the behavior asks for it and its target address has
                // a region ID.
                performer.DoPush = pccb.WantPush && !string.IsNullOrEmpty(pccb.Address.RegionId);
            }

            ExecutePerformer(performer);
        }

        private void ExecutePerformer(InteractionPerformer performer) 
        {
            // Subscribing before Perform means a performer that finishes or fails during Perform
            // is still unhooked and disposed.
            performer.Finished += Performer_Finished;
            performer.Error += Performer_Error;

            OnPerformerExecute(FieldEventArgs.Create(performer));

            performer.Perform();
        }

        private void Performer_Error(object sender, EventArgs e) 
        {
            // A sender that is not an InteractionPerformer is ignored by DisposePerformer.
            DisposePerformer(sender as InteractionPerformer);
        }

        private void Performer_Finished(object sender, EventArgs e) 
        {
            DisposePerformer(sender as InteractionPerformer);
        }

        private void DisposePerformer(InteractionPerformer performer) 
        {
            if (performer != null) 
            {
                // Handlers are removed before Dispose so a disposed performer no longer calls back
                // into this handler.
                performer.Error -= Performer_Error;
                performer.Finished -= Performer_Finished;
                performer.Dispose();
            }
        }

        public void InvokePlayTriggers() 
        {
            InvokeBehaviors(PlayBehaviors, PlayReason.FromPlayTrigger());
        }

        public void InvokeVariableTriggers(ZalvaTro.Download.Context.VariableSetEventArgs e) 
        {
            var behaviors = VariableTriggers.Where(trigger => DoesVariableTriggerEventApply((VariableTriggerEvent)trigger.Event, e)).Select(trigger => trigger.Behavior);
            InvokeBehaviors(behaviors, PlayReason.FromVariableTrigger());
        }

        private bool DoesVariableTriggerEventApply(VariableTriggerEvent vte, ZalvaTro.Download.Context.VariableSetEventArgs e) 
        {
            // A variable trigger applies when the event args match its configured variable name.
            return e.IsName(vte.VariableName);
        }

        public void InvokeStopTriggers(bool didDurationNaturallyElapse) 
        {
            var behaviors = StopTriggers.Where(trigger => DoesStopTriggerEventApply((StopTriggerEvent)trigger.Event, didDurationNaturallyElapse)).Select(trigger => trigger.Behavior);

            InvokeBehaviors(behaviors, PlayReason.FromStopTrigger());
        }

        private bool DoesStopTriggerEventApply(StopTriggerEvent ste, bool didDurationNaturallyElapse) 
        {
            // InvokeStopTriggers(false) runs only triggers whose condition is Always, while true
            // runs every stop trigger.
            return didDurationNaturallyElapse || ste.InvokeCondition == StopTriggerInvokeCondition.Always;
        }

        private void InvokeBehaviors(IEnumerable<InteractiveClickBehavior> behaviors, PlayReason playReason) 
        {
            InvokeBehaviors(behaviors, Container, playReason);
        }

        public void InvokeBehaviors(IEnumerable<InteractiveClickBehavior> behaviors, LiveDataContainer container, PlayReason playReason) 
        {
            // The host and source event are read once so every performer started in this call gets
            // the same values.
            IPlayer hostPlayer = HostPlayer;
            Event sourceEvent = SourceEvent;
            // The factory is fetched only when at least one behavior exists, so an empty set never
            // touches the host's playlist chain. The query is enumerated again by the loop below.
            InteractionPerformerFactory factory = behaviors.Any() ? hostPlayer.PlaylistPlayer.PlaylistPlayerService.PerformerFactory : null;

            foreach (var behavior in behaviors) 
            {
                InteractionPerformer performer = factory.CreatePerformer(hostPlayer, behavior, container, playReason);

                if (performer != null) 
                {
                    performer.SourceEvent = sourceEvent;
                    ExecutePerformer(performer);
                }
            }
        }
    }
}
